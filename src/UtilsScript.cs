/*
 * Static helpers for parsing hex colours, writing PNG files, JSON conversion through Newtonsoft,
 * an unbiased in-place list shuffle and a Unix-millisecond clock.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

public class UtilsScript : MonoBehaviour
{

    public static Color hexToColor(string hex)
    {
        // Replace strips these anywhere in the string, not just at the start.
        hex = hex.Replace("0x", "");//in case the string is formatted 0xFFFFFF
        hex = hex.Replace("#", "");//in case the string is formatted #FFFFFF
        byte a = 255;//assume fully visible unless specified in hex
        // Needs at least six hex digits, or Substring throws. For example, "FF8800" gives r 255, g
        // 136 and b 0.
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        //Only use alpha if the string has enough characters
        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
        }

        return new Color32(r, g, b, a);
    }
    public static bool saveImageToSdCard(Texture2D pTexture, string pPath, string pImageName)
    {
        byte[] bytes = pTexture.EncodeToPNG();
       
        if (!Directory.Exists(pPath))
        {
            Directory.CreateDirectory(pPath);
        }
        // The name is appended straight to the path, so pPath must end with a separator. Write
        // errors throw rather than return false.
        File.WriteAllBytes(pPath + pImageName, bytes);
        return true;
    }

    private IEnumerator ScreenshotEncode(Texture2D pTexture)
    {
        // wait for graphics to render
        yield return new WaitForEndOfFrame();

        byte[] dataToSave = pTexture.EncodeToPNG();

        // create file and write the image bytes
        File.WriteAllBytes("/mnt/sdcard/Coloring/Images/ColoredImage_1.png", dataToSave);

    }

    #region JSonUtility
    public static string GetJSONFromObject(object val)
    {
        return JsonConvert.SerializeObject(val);
    }
    public static T GetValueFromJSON<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json);
    }
    #endregion

    /// <summary>
    /// Fisher–Yates shuffle on cryptographic random bytes. Each pass picks k in 0..n-1 and swaps it
    /// into the last unshuffled slot.
    /// </summary>
    public static void Shuffle<T>(IList<T> list)
    {
        RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
        int n = list.Count;
        while (n > 1)
        {
            byte[] box = new byte[1];
            // Bytes at or above n * (255 / n) are redrawn so the modulo stays uniform. For n 10
            // the limit is 250, so each k has 25 accepted bytes.
            do provider.GetBytes(box);
            while (!(box[0] < n * (Byte.MaxValue / n)));
            int k = box[0] % n;
            n--;
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long CurrentTimeMillis()
    {
        // Milliseconds since the Unix epoch in UTC, with the fraction dropped by the cast.
        return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
    }
}
