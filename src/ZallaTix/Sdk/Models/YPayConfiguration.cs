namespace ZallaTix.Sdk.Models
{
    /// <summary>
    /// The payment service's address and the two keys sent with every request.
    /// </summary>
    public class YPayConfiguration
    {
        public string Server { get; set; } = "";
        public string AuthorizationToken { get; set; } = "";
        public string SoftwareAuthorization { get; set; } = "";
    }
}
