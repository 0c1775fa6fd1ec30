// Stand-in for Xamarin.Essentials, whose served netstandard build throws off a phone: the network state.
namespace Xamarin.Essentials
{
    /// <summary>
    /// How far the network reaches.
    /// </summary>
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    /// <summary>
    /// Network state; the stand-in is always online.
    /// </summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }
}
