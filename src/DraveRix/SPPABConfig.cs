/*
 * Parse fills ResourceInfoDict from dictionaries and lists of the form Json.Deserialize returns.
 * For each component id, the type string goes through ResourceTypeHelper.StringToType and every
 * resource group goes through ResourceGroup_Ver0_0_1.Parse.
 */
using System.Collections.Generic;

namespace DraveRix
{
    /// <summary>
    /// Resources an asset bundle's components ask for, keyed by component id:
    /// {"componentId": {"type": "image", "resourceGroups": [resource group, ...]}, ...}.
    /// </summary>
    public class SPPABConfig
    {
        public class ComponentResources
        {
            public ResourceType ResourcesType;
            public List<ResourceGroup_Ver0_0_1> Resources = new List<ResourceGroup_Ver0_0_1>();
        }

        public Dictionary<string, ComponentResources> ResourceInfoDict = new Dictionary<string, ComponentResources>();

        public void Parse(Dictionary<string, object> dict)
        {
            foreach (string componentId in dict.Keys)
            {
                Dictionary<string, object> componentDict = dict[componentId] as Dictionary<string, object>;
                ComponentResources resources = new ComponentResources();
                // A component without a "type" or "resourceGroups" key throws
                // KeyNotFoundException, and a value that is not a dictionary leaves componentDict
                // null and throws here.
                resources.ResourcesType = ResourceTypeHelper.StringToType(componentDict["type"] as string);
                foreach (object groupDict in componentDict["resourceGroups"] as List<object>)
                {
                    ResourceGroup_Ver0_0_1 group = new ResourceGroup_Ver0_0_1();
                    group.Parse(groupDict as Dictionary<string, object>);
                    resources.Resources.Add(group);
                }
                // Add throws when the id is already present, so a second Parse that repeats an id
                // from the first fails partway through.
                ResourceInfoDict.Add(componentId, resources);
            }
        }
    }
}
