namespace Zaldaro.SurveyServicesModel
{
    /// <summary>
    /// N has value zero, so a field of this type that is never set reads as N.
    /// </summary>
    public enum AuthenticationType
    {
        N,//none
        B,//basic
        D//digest
    }
}
