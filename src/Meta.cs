using TinyJSON;

/// <summary>
/// The "meta" part of model.json.
/// </summary>
public class Meta
{
    public string createdAt;

    public static Meta fromJson(Variant jso)
    {
        Meta meta = new Meta();
        meta.createdAt = (string)jso["createdAt"];
        return meta;
    }
}
