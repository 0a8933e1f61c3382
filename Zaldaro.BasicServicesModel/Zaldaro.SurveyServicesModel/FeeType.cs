namespace Zaldaro.SurveyServicesModel
{
    /// <summary>
    /// N has value zero, so a RelayDataStream whose Fee is never set reads as N.
    /// </summary>
    public enum FeeType
    {
        N,//no
        Y//yes
    }
}
