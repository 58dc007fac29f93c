using System;
using UnityEngine;

/// <summary>
/// The two colours of the background gradient; the top colour also fills the camera.
/// </summary>
[Serializable]
public class BackgroundTheme
{
    public Color topColor;
    public Color bottomColor;
}
