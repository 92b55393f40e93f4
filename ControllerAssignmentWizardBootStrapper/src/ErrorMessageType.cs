namespace ControllerAssignmentWizardBootStrapper
{
    /// <summary>
    /// What the error window reports: a missing .NET Framework 4.5, or a wizard that could not be
    /// extracted.
    /// </summary>
    public enum ErrorMessageType
    {
        DotNet45,
        EmbededResource
    }
}
