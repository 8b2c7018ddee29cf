/*
 * Regenerates the map when Return is pressed or Generate is called, seeding it from the current
 * clock ticks so each run differs. When autoPause is set it pauses the editor right after
 * generating.
 */
using System;
using Undying;
using UnityEngine;

public class MapGeneratorTester : MonoBehaviour
{
    [SerializeField]
    private MapGenerator mapGenerator;

    [SerializeField]
    private bool autoPause;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            Generate();
        }
    }

    public void Generate()
    {
        mapGenerator.Generate((int)DateTime.Now.Ticks);

        if (autoPause)
        {
            UnityEngine.Debug.Break();
        }
    }
}
