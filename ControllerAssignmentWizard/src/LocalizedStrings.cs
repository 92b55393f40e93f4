/*
 * Returns one WizardResources object, kept in a static field, from an instance property, so every
 * LocalizedStrings instance gives back the same resources.
 */
using ControllerAssignmentWizard.Resources;

namespace ControllerAssignmentWizard
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        private static WizardResources localizedResources = new WizardResources();

        public LocalizedStrings() 
        {
        }

        public WizardResources LocalizedResources { get { return localizedResources; } }
    }
}
