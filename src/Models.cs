/*
 * Data classes for Facebook results: FB_me holds a user's id, email and name, and FB_picture nests
 * one FB_picture_data with width, height, a silhouette flag and an image url.
 */
using System;
using UnityEngine;

//
// Facebook JSON models
//

[Serializable]
public class FB_me
{
    public string id;
    public string email;
    public string name;
}

[Serializable]
public class FB_profile_picture
{
    public string height;
}

[Serializable]
public class FB_picture
{
    public FB_picture_data data { get; set; }
    public string id { get; set; }
}

[Serializable]
public class FB_picture_data
{
    public int width { get; set; }
    public int height { get; set; }
    public bool is_silhouette { get; set; }
    public string url { get; set; }
}
