/*
 * Builds the current stage's maze from a JSON tile grid picked by Player.stage, then animates
 * stage 2's colours. Start reads the first layer's data, places a prefab for each tile code on a
 * 20 by 20 grid with 3-unit spacing, and merges all cube tiles into one mesh used for both drawing
 * and collision. Update pulses the cube emission and skybox tint only while the stage is 2.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class maze : MonoBehaviour
{
    public TextAsset[] jsonTexts;
    public GameObject coin, cube, plane, trap1, trap2, trap3, trap4;
    public Material cmat1, cmat2, pmat1, pmat2;

    MeshFilter mf;
    MeshRenderer mr;
    public Material lastSky;
    float t;

    void Start()
    {
        // Player.stage indexes jsonTexts directly, so the array needs an entry at that index.
        var jsonAsset = jsonTexts[Player.stage];
        var json = MiniJSON.Json.Deserialize(jsonAsset.text) as Dictionary<string, object>;
        var layers = json["layers"] as List<object>;
        var data = layers[0] as Dictionary<string, object>;
        // Only layer 0 is read; each entry is unboxed as long in the switch, so tile values must
        // deserialize as integers.
        var datas = data["data"] as List<object>;

        mf = GetComponent<MeshFilter>();
        mr = GetComponent<MeshRenderer>();
        if (Player.stage == 1)
        {
            GetComponent<MeshRenderer>().sharedMaterial = cmat1;
            plane.GetComponent<MeshRenderer>().sharedMaterial = pmat1;
        }
        else if (Player.stage == 2)
        {
            GetComponent<MeshRenderer>().sharedMaterial = cmat2;
            plane.GetComponent<MeshRenderer>().sharedMaterial = pmat2;
            RenderSettings.skybox = lastSky;
        }

        var instances = new List<CombineInstance>();
        // Exactly 400 tiles are read. Tile i sits at x = (i % 20) * 3 and z = -(i / 20) * 3, so i
        // = 45 gives x = 15, z = -6.
        for (int i = 0; i < 400; ++i)
        {
            switch ((long)datas[i])
            {
                case 2:
                    // The cube is created only to obtain its world matrix under this transform,
                    // then destroyed; its shape survives in the combined mesh.
                    var cubeObject = Instantiate(cube, new Vector3(i % 20 * 3, 1.5f, -(i / 20) * 3), Quaternion.identity, transform);
                    var com = new CombineInstance();
                    var cubeFilter = cubeObject.GetComponent<MeshFilter>();
                    com.mesh = cubeFilter.sharedMesh;
                    com.transform = cubeFilter.transform.localToWorldMatrix;
                    instances.Add(com);
                    Destroy(cubeObject);
                    break;
                case 3:
                    Instantiate(coin, new Vector3(i % 20 * 3, 0, -(i / 20) * 3), Quaternion.identity, transform);
                    break;
                case 4:
                    // trap1 sits just under the floor and takes the same material as the cubes.
                    var trap1g = Instantiate(trap1, new Vector3(i % 20 * 3, -0.99f, -(i / 20) * 3), Quaternion.identity, transform);
                    if (Player.stage == 1)
                    {
                        trap1g.GetComponent<MeshRenderer>().sharedMaterial = cmat1;
                    }
                    else if (Player.stage == 2)
                    {
                        trap1g.GetComponent<MeshRenderer>().sharedMaterial = cmat2;
                    }
                    break;
                case 5:
                    Instantiate(trap2, new Vector3(i % 20 * 3, 1.5f, -(i / 20) * 3), Quaternion.identity, transform);
                    break;
                case 6:
                    Instantiate(trap3, new Vector3(i % 20 * 3, 0.02f, -(i / 20) * 3), Quaternion.Euler(90f, 0f, 0f), transform);
                    break;
                case 7:
                    Instantiate(trap4, new Vector3(i % 20 * 3, 0, -(i / 20) * 3), Quaternion.identity, transform);
                    break;
                default:
                    break;
            }
        }
        var result = new Mesh();
        result.CombineMeshes(instances.ToArray());
        mf.sharedMesh = result;
        // Sharing the combined mesh with the collider makes cubes collide where they render.
        GetComponent<MeshCollider>().sharedMesh = result;
    }

    void Update()
    {
        if(Player.stage == 2)
        {
            t += Time.deltaTime;
            // r swings between 0 and 1, so emission fades black to red; c runs at half speed,
            // fading the tint between white and red.
            float r = (Mathf.Sin(t) + 1) / 2;
            Color rc = new Color(r, 0, 0);
            float c = (Mathf.Sin(t * 0.5f) + 1) / 2;
            Color cc = new Color(1.0f, c, c);
            // Editing sharedMaterial changes the material asset itself, so trap1 objects using
            // cmat2 pulse too.
            mr.sharedMaterial.SetColor("_EmissionColor", rc);
            RenderSettings.skybox.SetColor("_Tint", cc);
        }
    }
}
