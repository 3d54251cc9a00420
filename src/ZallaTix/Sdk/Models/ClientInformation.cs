namespace ZallaTix.Sdk.Models
{
    /// <summary>
    /// Guest contacts stored on an order as JSON under "sdk.ClientInformation".
    /// </summary>
    public class ClientInformation
    {
        public string Phone { get; set; } = "";
        public string? Email { get; set; }
        public string? Code { get; set; }
    }
}
