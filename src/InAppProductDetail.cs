/// <summary>
/// An in-app product's store ids per platform.
/// </summary>
public class InAppProductDetail
{
    public int Id { get; set; }
    public string ProductId { get; set; }
    public string IOSId { get; set; }
    public string AndroidId { get; set; }
    public bool IsConsumable { get; set; }
}
