using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

/// <summary>
/// A node of the model hierarchy: the transform part (see UnityTransform) plus
/// "components": [{"type": "MeshFilter", ...}, {"type": "SkinnedMeshRenderer", ...}], which may
/// be left out.
/// </summary>
public class UnityComponent
{
    public static GameObject fromJson(Variant jso, string path, ref Dictionary<Variant, SkinnedMeshRenderer> smrs)
    {
        GameObject go = UnityTransform.fromJson(jso, path, ref smrs);

        Variant components;
        try
        {
            components = jso["components"];
        }
        catch (KeyNotFoundException)
        {
            return go;
        }

        ResourcesManager resMgr = go.AddComponent<ResourcesManager>();
        foreach (Variant component in (ProxyArray)components)
        {
            string type = (string)component["type"];
            if (type == "MeshFilter")
            {
                UnityMeshFilter.fromJson(go, component, path, resMgr);
            }
            else if (type == "SkinnedMeshRenderer")
            {
                // The bones are attached by UnityModel once the whole hierarchy exists.
                smrs.Add(component, UnitySkinnedMeshRenderer.fromJson(go, component, path, resMgr));
            }
            else
            {
                Debug.LogWarning(string.Format("Unknown model component type '{0}' on {1}.", type, go.name));
            }
        }

        return go;
    }
}
