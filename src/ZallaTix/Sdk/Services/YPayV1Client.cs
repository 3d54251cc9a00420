namespace ZallaTix.Sdk.Services
{
    /// <summary>
    /// The client of the service's V1 API. Nothing calls it yet and no setting selects it.
    /// </summary>
    public class YPayV1Client
    {
    }
}
