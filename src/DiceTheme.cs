/*
 * Holds the materials for a die's body, pips and outlines in four states (default, highlight,
 * active and star mode), plus a price and a separate mesh used in star mode.
 */
using System;
using UnityEngine;

[Serializable]
public class DiceTheme
{
    public int price = 100;

    [Space]
    public Material defaultMaterial;
    public Material highlightMaterial;
    public Material activeMaterial;
    public Material starModeMaterial;

    [Space]
    public Material defaultPipMaterial;
    public Material activePipMaterial;
    public Material highlightPipMaterial;
    public Material starModePipMaterial;

    [Space]
    public Material defaultOutlineMaterial;
    public Material activeOutlineMaterial;
    public Material highlightOutlineMaterial;
    public Material starModeOutlineMaterial;

    [Space]
    public Mesh starModeMesh;
}
