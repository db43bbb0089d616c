namespace DraveRix
{
    /// <summary>
    /// States of a product certification. NativeUIPlugin.ProductCertifyStatusChanged sends the
    /// integer value as text, so the order of the members is part of the native protocol.
    /// </summary>
    public enum ProductCertifyState
    {
        ProductCertifying = 0,
        ProductCertifySuccessed = 1,
        ProductCertifyFailed = 2,
        ProductCertifyRestricted = 3,
        ProductCertifyNetworkDown = 4,
    }
}
