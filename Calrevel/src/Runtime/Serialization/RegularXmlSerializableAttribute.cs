using System;

namespace Calrevel.Runtime.Serialization
{
    /// <summary>
    /// Marks whether a field or property takes part in regular XML serialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RegularXmlSerializableAttribute : Attribute
    {
        public bool IsSerializable { get; private set; }

        public RegularXmlSerializableAttribute(bool isSerializable)
        {
            IsSerializable = isSerializable;
        }
    }
}
