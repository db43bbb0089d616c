/*
 * Base of the scene node tree. Each node holds its type, name and transform relative to the
 * chapter marker, plus its child nodes. The static Parse reads the type, creates the matching
 * subclass and fills the common fields. It then lets the subclass read its own keys through
 * ParseWithType before recursing into "subNodes". ToDict writes the common fields, and subclasses
 * call base.ToDict and add their own keys. Rotation is read from "quaternion" when that key is
 * present, otherwise from Euler angles in "rotation", and it is always written as "quaternion".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DraveRix.MiniJSON;
using UnityEngine;

namespace DraveRix {
    public class SPPNode_Ver0_0_1
    {
        //节点类型
        public ResourceType Type;
        //节点名称
        public string Name;
        //节点在父节点坐标系(Chapter对应的marker坐标系)下的相对位置
        public Vector3 Position;
        //节点在父节点坐标系(Chapter对应的marker坐标系)下的相对旋转
        public Quaternion Rotation;
        //节点在父节点坐标系(Chapter对应的marker坐标系)下的相对缩放值
        public Vector3 Scale;
        //子节点数组
        public List<SPPNode_Ver0_0_1> SubNodes = new List<SPPNode_Ver0_0_1>();

        public static SPPNode_Ver0_0_1 Parse(Dictionary<string, object> dict)
        {
            SPPNode_Ver0_0_1 node = null;
            ResourceType type = ResourceTypeHelper.StringToType(dict["type"] as string);
            // Only these seven types have node classes; for any other type, such as the dataset
            // types or Unknown, node stays null and the assignment after the switch throws
            // NullReferenceException.
            switch (type)
            {
                case ResourceType.Video:
                    node = new SPPVideo_Ver0_0_1();
                    break;
                case ResourceType.Model3D:
                    node = new SPPModel_Ver0_0_1();
                    break;
                case ResourceType.AssetBundle:
                    node = new SPPAssetBundle_Ver0_0_1();
                    break;
                case ResourceType.Image:
                    node = new SPPImage_Ver0_0_1();
                    break;
                case ResourceType.Audio:
                    node = new SPPAudio_Ver0_0_1();
                    break;
                case ResourceType.Text:
                    node = new SPPText_Ver0_0_1();
                    break;
                case ResourceType.Button:
                    node = new SPPButton_Ver0_0_1();
                    break;
                default:
                    break;
            }
            // Parses the same string again, so the result equals the switch value.
            node.Type = ResourceTypeHelper.StringToType(dict["type"] as string);
            node.Name = dict["name"] as string;
            // "position" and "scale" are required.
            node.Position = Utils.ListToVector3(dict["position"] as IList);
            if (dict.ContainsKey("quaternion"))
            {
                node.Rotation = Utils.ListToQuaternion(dict["quaternion"] as IList);
            }
            else
            {
                // Quaternion.Euler takes degrees, so "rotation" holds Euler angles in degrees.
                node.Rotation = Quaternion.Euler(Utils.ListToVector3(dict["rotation"] as IList));
            }
            node.Scale = Utils.ListToVector3(dict["scale"] as IList);
            // Runs after the common fields and before the children, so subclass parsing can use
            // Type and Name but sees no SubNodes yet.
            node.ParseWithType(dict);
            if (dict.ContainsKey("subNodes"))
            {
                List<object> subNodeDicts = dict["subNodes"] as List<object>;
                foreach (object subNodeDict in subNodeDicts)
                {
                    // Recursion follows the nesting depth, and each child can itself be any
                    // supported node type.
                    node.SubNodes.Add(Parse(subNodeDict as Dictionary<string, object>));
                }
            }
            return node;
        }

        /// <summary>
        /// Reads nothing beyond the common fields; overrides read their own keys from the same
        /// dictionary.
        /// </summary>
        protected virtual void ParseWithType(Dictionary<string, object> dict)
        {

        }

        public virtual Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("type", ResourceTypeHelper.TypeToString(Type, true));
            dict.Add("name", this.Name);
            dict.Add("position", Utils.Vector3ToList(Position));
            dict.Add("scale", Utils.Vector3ToList(Scale));
            // Rotation is always written as a quaternion, so a node read from "rotation" is read
            // back through the "quaternion" branch next time.
            dict.Add("quaternion", Utils.QuaternionToList(Rotation));
            if (this.SubNodes != null)
            {
                // SubNodes starts as an empty list, so "subNodes" is written on every node, as an
                // empty array for leaves.
                List<Dictionary<string, object>> nodeDicts = new List<Dictionary<string,object>>();
                foreach (SPPNode_Ver0_0_1 node in this.SubNodes)
                {
                    nodeDicts.Add(node.ToDict());
                }
                dict.Add("subNodes", nodeDicts);
            }
            return dict;
        }

    }
}
