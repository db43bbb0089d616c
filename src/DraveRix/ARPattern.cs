/*
 * ARPattern holds a pattern's identifiers, dataset info and content config. InitSPImageTarget
 * builds its SPImageTarget from the dataset path, IeID and marker size. SPImageTarget only holds
 * values, and its public properties are set only by its constructor.
 */
namespace DraveRix
{
    using System.IO;

    using UnityEngine;

    using EasyAR;

    public class ARPattern
    {
        public string IeID;
        public string Timestamp;
        public string Title;

        public bool WatermarkDisable;

        public DatasetInfo DatasetInfo;
        public SPPConfig ContentConfig;

        public SPImageTarget FenvatoTarget;
        public ImageTarget ImageTarget;

        public void InitSPImageTarget()
        {
			// Each backslash in the dataset path is doubled, so "a\b" becomes "a\\b". The path is
			// marked Absolute storage, and the marker width and height become the image size.
			FenvatoTarget = new SPImageTarget(
                this.DatasetInfo.DatasetPath.Replace(@"\", @"\\"),
				StorageType.Absolute, 
                this.IeID, 
                new Vector2(this.DatasetInfo.MarkerWidth, this.DatasetInfo.MarkerHeight));
        }
    }

	public class SPImageTarget
	{
		public bool IsValid;
		public SPImageTarget(string path, StorageType storage, string ieID, Vector2 imageSize)
		{
			Path = path;
			Storage = storage;
			IeID = ieID;
			ImageSize = imageSize;
		}
		
		public string Path { get; private set; }
		
		public StorageType Storage { get; private set; }
		
		public string IeID { get; private set; }
		
		public Vector2 ImageSize { get; private set; }
	}
}
