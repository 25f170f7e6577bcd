/*
 * Groups fixed integer constants in a static class; it holds no mutable state or methods and needs
 * no setup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Advertisements;
public static class LevelManager {
	
    public const int EmptyLevel = 25;
    public const int RaceCount = 22;
    public const int DerpyCount = 2;
    public const int Variant = 7;
    public const int MainMenu = 26;

 }
