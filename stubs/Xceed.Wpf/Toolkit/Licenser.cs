// Stand-in for Xceed.Wpf.Toolkit's Licenser. This replacement has no licensed features: no key is valid in
// it and nothing is unlocked by one; the key set by the application is only kept.
namespace Xceed.Wpf.Toolkit
{
    public static class Licenser
    {
        /// <summary>The key the application sets; kept as given, never checked.</summary>
        public static string LicenseKey { get; set; }
    }
}
