/*
 * Declares an empty public class with no members or behavior.
 */
namespace UC_Wifi
{
    public class Chkbox_WiFi
    {
    }
}
