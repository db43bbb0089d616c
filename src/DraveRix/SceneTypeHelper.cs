namespace DraveRix
{
    /// <summary>
    /// Maps the load type string of a cloud hit to a SceneType.
    /// </summary>
    public class SceneTypeHelper
    {
        /// <summary>
        /// Matching ignores case, so "cloudScene" gives CloudScene; unmatched strings give Unknown,
        /// and a null type throws.
        /// </summary>
        public static SceneType StringToSceneType(string type)
        {
            if (SceneType.CloudScene.ToString().ToLower() == type.ToLower())
            {
                return SceneType.CloudScene;
            }
            return SceneType.Unknown;
        }
    }
}
