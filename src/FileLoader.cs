/*
 * Loads files from the app's persistent data folder. OnLoadImage is a coroutine that reads an
 * image through WWW and turns it into a sprite on a UI Image. OnLoadText reads a whole text file
 * at once. Both append the given path straight onto persistentDataPath with no separator, so the
 * path needs its own leading slash.
 */
using System.Collections;
using UnityEngine;
using System.IO;
using UnityEngine.UI;

public class FileLoader
{
    public static IEnumerator OnLoadImage(Image objImg, string imgPath, bool bSetNative = true)
    {
        string filePath = "file://" + Application.persistentDataPath + imgPath;

        WWW www = new WWW(filePath);
        yield return www;

        Texture2D texture = www.texture;
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;

        if (objImg)
        {
            // The pivot (0,0) is the sprite's bottom-left corner, at 100 pixels per unit.
            objImg.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100.0f);

            if (bSetNative)
            {
                objImg.SetNativeSize();
            }
        }
    }

    public static string OnLoadText(string fileName)
    {
        string path = Application.persistentDataPath + fileName;

        if (!File.Exists(path))
        {
            // A missing file gives null rather than an exception.
            return null;
        }

        StreamReader sr = new StreamReader(path);
        string jsonData = sr.ReadToEnd();
        sr.Close();

        return jsonData;
    }
}
