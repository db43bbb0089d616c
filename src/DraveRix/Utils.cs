using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Text;
using System.Globalization;

using UnityEngine.UI;
using EasyAR;

namespace DraveRix {

  public class Utils {
    
    internal enum QuadMeshXYZ { XZ, XY };

    // Under Unity an exception in a socket callback is logged and the app goes on.
    internal static AsyncCallback LoggedCallback(AsyncCallback callback) {
      return ar => {
        try {
          callback(ar);
        } catch (Exception e) {
          Debug.LogException(e);
        }
      };
    }

    internal static string ComposePathForWWW(string path) {
      string url = "file://" + path;
      return url;
    }

    internal static Mesh GetQuadMesh(float width, float height, QuadMeshXYZ xyz, bool inverse = false) {
      var mesh = new Mesh();
      // (0, 0)
      // 0 --- 1
      // |     |
      // 2 --- 3
      float xOffset = width * 0.5f;
      float yOffset = height * 0.5f;
      switch (xyz) {
        case QuadMeshXYZ.XZ:
          mesh.vertices = new Vector3[] {
            new Vector3(-xOffset, 0, yOffset),
            new Vector3(xOffset, 0, yOffset),
            new Vector3(-xOffset, 0, -yOffset),
            new Vector3(xOffset, 0, -yOffset),
          };
          mesh.normals = new Vector3[] {
            new Vector3(0, 1, 0),
            new Vector3(0, 1, 0),
            new Vector3(0, 1, 0),
            new Vector3(0, 1, 0),
          };
          break;
        case QuadMeshXYZ.XY:
          mesh.vertices = new Vector3[] {
            new Vector3(-xOffset, yOffset),
            new Vector3(xOffset, yOffset),
            new Vector3(-xOffset, -yOffset),
            new Vector3(xOffset, -yOffset),
          };
          mesh.normals = new Vector3[] {
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1),
          };
          break;
      }

      if (inverse) {
        mesh.uv = new Vector2[] {
          new Vector2(1, 0),
          new Vector2(0, 0),
          new Vector2(1, 1),
          new Vector2(0, 1),
        };
      } else {
        mesh.uv = new Vector2[] {
          new Vector2(0, 1),
          new Vector2(1, 1),
          new Vector2(0, 0),
          new Vector2(1, 0),
        };
      }

      mesh.SetIndices(new int[] { 0, 1, 2, 2, 1, 3 }, MeshTopology.Triangles, 0);
      return mesh;
    }


    internal static Vector3 ListToVector3(IList list) {
      var vec = new Vector3();
      try {
        vec.x = float.Parse(list[0] as string, CultureInfo.InvariantCulture);
        vec.y = float.Parse(list[1] as string, CultureInfo.InvariantCulture);
        vec.z = float.Parse(list[2] as string, CultureInfo.InvariantCulture);
      } catch (Exception ex) {
        throw ex;
      }
      return vec;
    }

    internal static List<string> Vector3ToList(Vector3 vec) {
      var ret = new List<string>();
      ret.Add(vec[0].ToString(CultureInfo.InvariantCulture));
      ret.Add(vec[1].ToString(CultureInfo.InvariantCulture));
      ret.Add(vec[2].ToString(CultureInfo.InvariantCulture));
      return ret;
    }

    internal static Vector4 ListToVector4(IList list) {
      if (list.Count != 4) return new Vector4();
      var vec = new Vector4();
      try {
        vec.x = float.Parse(list[0] as string, CultureInfo.InvariantCulture);
        vec.y = float.Parse(list[1] as string, CultureInfo.InvariantCulture);
        vec.z = float.Parse(list[2] as string, CultureInfo.InvariantCulture);
        vec.w = float.Parse(list[3] as string, CultureInfo.InvariantCulture);
      } catch (Exception ex) {
        throw ex;
      }
      return vec;
    }

    internal static List<string> Vector4ToList(Vector4 vec) {
      var ret = new List<string>();
      ret.Add(vec[0].ToString(CultureInfo.InvariantCulture));
      ret.Add(vec[1].ToString(CultureInfo.InvariantCulture));
      ret.Add(vec[2].ToString(CultureInfo.InvariantCulture));
      ret.Add(vec[3].ToString(CultureInfo.InvariantCulture));
      return ret;
    }

    internal static Quaternion ListToQuaternion(IList list) {
      if (list.Count != 4) return Quaternion.identity;
      var ret = new Quaternion();
      try {
        ret.x = float.Parse(list[0] as string, CultureInfo.InvariantCulture);
        ret.y = float.Parse(list[1] as string, CultureInfo.InvariantCulture);
        ret.z = float.Parse(list[2] as string, CultureInfo.InvariantCulture);
        ret.w = float.Parse(list[3] as string, CultureInfo.InvariantCulture);

      } catch (Exception ex) {
        throw ex;
      }
      return ret;
    }

    internal static List<string> QuaternionToList(Quaternion quaternion) {
      var ret = new List<string>();
      ret.Add(quaternion.x.ToString(CultureInfo.InvariantCulture));
      ret.Add(quaternion.y.ToString(CultureInfo.InvariantCulture));
      ret.Add(quaternion.z.ToString(CultureInfo.InvariantCulture));
      ret.Add(quaternion.w.ToString(CultureInfo.InvariantCulture));
      return ret;
    }

    internal static Color ListToColor(IList list) {
      Vector3 colorVec = ListToVector3(list);
      var ret = Color.white;
      ret.r = colorVec.x;
      ret.g = colorVec.y;
      ret.b = colorVec.z;
      return ret;
    }

    internal static List<string> ColorToList(Color color) {
      var ret = new List<string>();
      ret.Add(color.r.ToString(CultureInfo.InvariantCulture));
      ret.Add(color.g.ToString(CultureInfo.InvariantCulture));
      ret.Add(color.b.ToString(CultureInfo.InvariantCulture));
      return ret;
    }

    internal static Color StringToColor(string colorStr) {
      byte r = Convert.ToByte(colorStr.Substring(1, 2), 16);
      byte g = Convert.ToByte(colorStr.Substring(3, 2), 16);
      byte b = Convert.ToByte(colorStr.Substring(5, 2), 16);
      byte a = colorStr.Length == 9 ? Convert.ToByte(colorStr.Substring(7, 2), 16) : (byte)255;
      return new Color32(r, g, b, a);
    }

    internal static string ColorToString(Color32 color) {
      return "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
    }

    internal static Texture2D LoadLocalImage(string pathname) {
      var texture = new Texture2D(16,16,TextureFormat.RGB24,false);
      try {
        var b = File.ReadAllBytes(pathname);
        texture.LoadImage(b);
      } catch {
        texture = null;
      }
      return texture;
    }

    // just a naive bit operation
    internal static string DecryptNaiveBitEncryptedResponse(byte[] src) {
      var dst = new byte[src.Length];
      var key = new byte[] { 0x00, 0x00, 0x00, 0x00 };
      int i = 0;
      for (i = 0; i < src.Length - 4; i += 4) {
        dst[i] = (byte)~(src[i] ^ key[0]);
        dst[i + 1] = (byte)~(src[i + 1] ^ key[1]);
        dst[i + 2] = (byte)~(src[i + 2] ^ key[2]);
        dst[i + 3] = (byte)~(src[i + 3] ^ key[3]);
      }

      for (;i < src.Length;i++) {
        dst[i] = (byte)~(src[i] ^ key[i % 4]);
      }

      var ret = Encoding.UTF8.GetString(dst);
      return ret;
    }

    internal static string EncryptionPlayerPrefString(string src) {
      var old = Encoding.UTF8.GetBytes(src);
      var dst = new byte[old.Length];
      var key = new byte[] {0x00,0x00,0x00,0x00};
      int i = 0;
      for (i = 0;i < old.Length - 4;i += 4) {
        dst[i] = (byte) (~old[i] ^ key[0]);
        dst[i + 1] = (byte) (~old[i + 1] ^ key[1]);
        dst[i + 2] = (byte) (~old[i + 2] ^ key[2]);
        dst[i + 3] = (byte) (~old[i + 3] ^ key[3]);
      }

      for (;i < old.Length;i++) {
        dst[i] = (byte) (~old[i] ^ key[i % 4]);
      }

      string str = Convert.ToBase64String(dst);
      return str;
    }

    internal static string DecryptionPlayerPrefString(string src) {
      byte[] old = null;
      try {
        old = Convert.FromBase64String(src); 
      } catch (Exception ex) {
        if (Config.EnableDebugError()) {
          Debug.LogError("decrypt player pref failed " + ex.ToString());
        }
      }
      if (old == null)
        return null;
      var dst = new byte[old.Length];
      var key = new byte[] { 0x00, 0x00, 0x00, 0x00 };
      int i = 0;
      for (i = 0; i < old.Length - 4; i += 4) {
        dst[i] = (byte)~(old[i] ^ key[0]);
        dst[i + 1] = (byte)~(old[i + 1] ^ key[1]);
        dst[i + 2] = (byte)~(old[i + 2] ^ key[2]);
        dst[i + 3] = (byte)~(old[i + 3] ^ key[3]);
      }

      for (;i < old.Length;i++) {
        dst[i] = (byte)~(old[i] ^ key[i % 4]);
      }

      string ret = Encoding.UTF8.GetString(dst);
      return ret;
    }

    internal static string GetEncrypedPlayerPrefString(string key) {
      var valueStr = PlayerPrefs.GetString(key);
      return DecryptionPlayerPrefString(valueStr);
    }

    internal static void SetEncrypedPlayerPrefString(string key, string value) {
      var str = EncryptionPlayerPrefString(value);
      PlayerPrefs.SetString(key, str);
    }

    // return t1 > t2
    internal static bool TimeStampNewer(string t1, string t2) {
      var ts1 = int.Parse(t1);
      var ts2 = int.Parse(t2);
      return ts1 > ts2;
    }

    // return [mainversion,sitversion,subversion]
    internal static List<uint> ExtractVersion(string versionStr,int length = 3) {
      var list = new List<uint>();
      var vs = versionStr.Split(new char[] { '.' });
      foreach (var v in vs) {
        list.Add(uint.Parse(v));
      }
      while (list.Count < length) {
        list.Add(0);
      }
      return list;
    }


    internal static string GetAssetBundlePlatformKey() {
      string ret = "StandaloneWindows";
      #if UNITY_EDITOR_OSX
      ret = "StandaloneOSXIntel64";
      #elif UNITY_IOS
      ret = "iOS";
      #elif UNITY_STANDALONE_WIN
      ret = "StandaloneWindows";
      #elif UNITY_ANDROID
      ret = "Android";
      #endif
      return ret;
    }
  }
}
