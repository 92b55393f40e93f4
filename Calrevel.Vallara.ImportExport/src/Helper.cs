/*
 * Extension helpers that convert between enum values and text. GetDescription gives a member's
 * DescriptionAttribute text or its name. ParseIntoEnum reads text back, first as a defined number
 * and otherwise through GetValueFromDescription. BulkTemplateBase chains the two to turn a numeric
 * refresh setting into description text.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Calrevel.Vallara.ImportExport
{
    public static class Helper
    {
        public static string GetDescription<T>(this T source)
        {
            // Looks the member up by name, so source must be a value whose ToString is the name of
            // a public field of its type, as a defined enum member is.
            FieldInfo fi = source.GetType().GetField(source.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Only the first DescriptionAttribute counts; a member without one is written by its
            // name.
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return source.ToString();
        }

        /// <summary>
        /// Convert a string to an enum
        /// </summary>
        public static T ParseIntoEnum<T>(this String s)
        { 
            int value;
            
            //
            // Try parsing the string as an int
            //
            bool isInt = Int32.TryParse(s, out value);

            //
            // Is it an int?
            //
            if (isInt)
            {
                // The throw below is caught at once, so a number with no member goes to the same
                // lookup as plain text: "7" with no member 7 matches only a member named or
                // described "7", else ArgumentException follows.
                try {
                    //
                    // Is there an enum member for the given int?
                    //
                    if (Enum.IsDefined(typeof(T), value))
                    {
                        return (T)Enum.ToObject(typeof(T), value);
                    }

                    //
                    // Enum doesn't have the value
                    //
                    else
                    {
                        throw new Exception(
                            string.Format("Enum {0} does not have a member with index {1}",
                                          typeof(T).Name, value)
                            );
                    }
                }
                catch
                {
                    return s.GetValueFromDescription<T>();
                }
            }
            else
            {
                return s.GetValueFromDescription<T>();
            }
        }
 
        /// <summary>
        /// Gets the enum value given its name or its description using the DescriptionAttribute
        /// </summary>
        public static T GetValueFromDescription<T>(this string description)
        { 
            var type = typeof(T);
            
            if (!type.IsEnum) throw new InvalidOperationException();
            
            // Returns the first case-sensitive match; a member with a DescriptionAttribute matches
            // only by its description, never by its name.
            foreach (var field in type.GetFields())
            {
                var attribute = Attribute.GetCustomAttribute(field,
                    typeof(DescriptionAttribute)) as DescriptionAttribute;
                
                if (attribute != null)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }
            
            throw new ArgumentException("Not found.", "description");
        }
    }
}
