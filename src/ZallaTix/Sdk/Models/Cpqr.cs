namespace ZallaTix.Sdk.Models
{
    /// <summary>
    /// A Customer Presented QR: the "YAQR..." text the guest's phone shows.
    /// </summary>
    public class Cpqr
    {
        public string Payload { get; set; } = "";
    }
}
