/*
 * Opens the device mail client with a mailto link whose subject is the given title and whose body
 * is a template carrying the user id, device model and operating system, both URL-escaped.
 */
using UnityEngine;

public static class MailClient
{
    public static void EmailUs(string email, string title, string userId)
    {
        string escapedTitle = MyEscapeURL(title);
        string escapedBody = MyEscapeURL("====================================\n" +
                                     "Please Do Not Modify This!\n" +
                                     "ID: " + userId + "\n" +
                                     "Model: " + SystemInfo.deviceModel + "\n" +
                                     "OS: " + SystemInfo.operatingSystem + "\n" +
                                     "====================================\n" +
                                     "Please enter your message here");
        
        Application.OpenURL("mailto:"+email+"?subject="+escapedTitle+"&body="+escapedBody);
    }

    private static string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
