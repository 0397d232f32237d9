/*
 * Holds a friend's ID, name and photo, built from a Facebook friend entry. Parsing starts an
 * asynchronous two-request download of the profile picture. When the download finishes, the sprite
 * is stored and PhotoChange subscribers are notified; until then, Photo falls back to the
 * manager's default photo.
 */
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class SocialProfile
{
    [SerializeField] private Sprite photo;
    /// <summary>
    /// Starting with an empty handler lets OnPhotoChange be invoked with no subscribers without a
    /// null check.
    /// </summary>
    private event Action OnPhotoChange = () => { };

    public string ID = "0";
    public string Name = "Unknown";

    public static SocialProfile ParseFacebookJSON(object data)
    {
        var obj = data as Dictionary<string, object>;
        SocialProfile result = new SocialProfile();
        result.ID = (string)obj["id"];
        result.Name = (string)obj["name"];

        result.DownloadFacebookPicture();
        return result;
    }

    private void DownloadFacebookPicture()
    {
        // Requests the Graph API picture endpoint for this ID with redirect disabled, so the reply
        // is JSON describing the picture rather than the image itself.
        string url = string.Format(
            "https://graph.facebook.com/{0}/{1}/picture?redirect=0&type=square&width=128",
            FB.GraphApiVersion,
            ID);

        UnityWebRequest.Get(url).SendWebRequest().completed += infoOperation =>
        {
            UnityWebRequest infoRequest = (infoOperation as UnityWebRequestAsyncOperation).webRequest;
            var data = JsonUtility.FromJson<FacebookGraphPicture>(infoRequest.downloadHandler.text);

            // Silhouette pictures are skipped, which leaves Photo on the default sprite.
            if (!data.data.is_silhouette)
            {
                UnityWebRequestTexture.GetTexture(data.data.url).SendWebRequest().completed += textureOperation =>
                {
                    UnityWebRequest textureRequest = (textureOperation as UnityWebRequestAsyncOperation).webRequest;
                    Texture2D texture = DownloadHandlerTexture.GetContent(textureRequest);
                    // The sprite covers the whole texture with a centered pivot at 100 pixels per
                    // unit.
                    photo = Sprite.Create(
                        texture,
                        new Rect(0, 0, texture.width, texture.height),
                        Vector2.one * 0.5f, 100);
                    OnPhotoChange();
                };
            }
        };
    }

    public event Action PhotoChange
    {
        add { OnPhotoChange += value; }
        remove { OnPhotoChange -= value; }
    }

    public Sprite Photo
    {
        get
        {
            return photo ?? App.SocialManager.DefaultUserPhoto;
        }
    }

    /// <summary>
    /// Field names match the JSON keys because JsonUtility maps values by field name.
    /// </summary>
    [Serializable]
    private struct FacebookGraphPicture
    {
        public FacebookGraphPicture_Data data;
    }

    [Serializable]
    private struct FacebookGraphPicture_Data
    {
        public int width;
        public int height;
        public string url;
        public bool is_silhouette;
    }
}
