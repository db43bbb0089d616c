using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Owns the runtime resources (textures) an imported model node created, and destroys them with
/// the node.
/// </summary>
public class ResourcesManager : MonoBehaviour
{
    private List<Object> m_Resources = new List<Object>();

    public void addResrouce(Object resource)
    {
        m_Resources.Add(resource);
    }

    void OnDestroy()
    {
        foreach (Object resource in m_Resources)
        {
            if (resource != null)
            {
                Destroy(resource);
            }
        }
        m_Resources.Clear();
    }
}
