using System.ComponentModel.DataAnnotations;

/// <summary>
/// Settings shared across services; both values stay null until assigned.
/// </summary>
public class GlobalConfig
{
    public string GlobalEdid { get; set; }
    public string GlobalEdidType { get; set; }

    public GlobalConfig()
    {
    }

}
