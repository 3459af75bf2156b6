// Stands for the Windows Runtime's Windows.Networking.Connectivity.NetworkAuthenticationType.
namespace Windows.Networking.Connectivity
{
    public enum NetworkAuthenticationType { None = 0, Unknown = 1, Open80211 = 2, SharedKey80211 = 3, Wpa = 4, WpaPsk = 5, WpaNone = 6, Rsna = 7, RsnaPsk = 8, Ihv = 9, Wpa3 = 10, Wpa3Enterprise192Bits = 10, Wpa3Sae = 11, Owe = 12, Wpa3Enterprise = 13 }
}
