/*
 * External access, public base URL, HTTP port (default 5080) and HTTPS-when-external settings for
 * hosting.
 */
namespace RentApartment.Core.Options;

public sealed class HostingOptions
{
    public const string SectionName = "Hosting";

    public bool AllowExternalAccess { get; set; }
    public string? PublicBaseUrl { get; set; }
    public int HttpPort { get; set; } = 5080;
    public bool RequireHttpsWhenExternal { get; set; } = true;
}
