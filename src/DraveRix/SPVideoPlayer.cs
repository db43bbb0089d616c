/*
 * Sets up an EasyAR video player, either from an SPPVideo_Ver0_0_1 description or from explicit
 * arguments, and tracks its playback state. Awake subscribes to the base class's ready and end
 * events, which set IsReady and IsEnd. Each Init clears IsReady before reconfiguring, so callers
 * can poll it until the new video has loaded. Both Init overloads set autoplay, loop, an absolute
 * path, a shader and video type chosen by a transparency code, the scale mode and the Y scale
 * plane. Play clears IsEnd before starting.
 */
namespace DraveRix
{
	using UnityEngine;
	using System.IO;
	using EasyAR;
	
	public class SPVideoPlayer : EasyAR.VideoPlayerBaseBehaviour
	{
		public bool IsReady
		{
		    get;
		    private set;
		}
		
		public bool IsEnd
		{
		    get;
		    private set;
		}
		
		void Awake()
		{
		    base.Awake();
		    IsReady = false;
		    VideoReadyEvent += SPVideoPlayer_VideoReadyEvent;
		    VideoReachEndEvent += SPVideoPlayer_VideoReachEndEvent;
		    
		    // This is the starting scale factor; Init sets it back to 0.1 only when the scale mode
		    // is Default.
		    this.VideoScaleFactorBase = 0.1f;
		}
		
		// Init from SPPVideo_Ver0_0_1.cs
		public bool Init(SPPVideo_Ver0_0_1 video)
		{
		    IsReady = false;
		    {
		        // This is null when no resource info exists or its first file is not on disk; then
		        // nothing is changed and Init returns false.
		        string path = GetVideoPath(video);
		        if (path != null)
		        {
		            EnableAutoPlay = video.AutoPlay;
		            EnableLoop = video.Loop;
		            Path = path;
		    	    Storage = EasyAR.StorageType.Absolute;
		            // Code 0 gives an opaque unlit texture, 1 full transparency and 2 a
		            // transparent channel; any other value leaves the shader and Type as they
		            // were.
		            switch (video.TransparentInfo.Type)
		            {
		                case 0:
		                    renderer.material.shader = Shader.Find("Unlit/Texture");
		                    Type = VideoType.Normal;
		                    break;
		                case 1:
		                    renderer.material.shader = Shader.Find("EasyAR/TransparentVideo");
		                    Type = VideoType.FullTransparent;
		                    break;
		                case 2:
		                    renderer.material.shader = Shader.Find("EasyAR/TransparentVideo");
		                    Type = VideoType.TransparentChannel;
		                    break;
		            }
		            
		            // The integer is cast straight to ScaleMode, so its numbering must match that
		            // enum.
		            this.VideoScaleMode = (ScaleMode)video.AutoScale;
		            if (this.VideoScaleMode == ScaleMode.Default)
		            {
		            	this.VideoScaleFactorBase = 0.1f;
		            }
					
					this.VideoScalePlane = ScalePlane.Y;
		            
		            return true;
		        }
		    }
		    return false;
		}

		/// <summary>
		/// This does the same setup from caller values; only a null path makes it return false, and
		/// the file's existence is not checked here.
		/// </summary>
		public bool Init(string path,bool autoPlay,bool loop,int transparentType,int scaleMode)
		{
		    IsReady = false;
		    if (path != null)
		    {
		        EnableAutoPlay = autoPlay;
		        EnableLoop = loop;
		        Path = path;
		        Storage = EasyAR.StorageType.Absolute;
		        switch (transparentType)
		        {
		            case 0:
		                renderer.material.shader = Shader.Find("Unlit/Texture");
		                Type = VideoType.Normal;
		                break;
		            case 1:
		                renderer.material.shader = Shader.Find("EasyAR/TransparentVideo");
		                Type = VideoType.FullTransparent;
		                break;
		            case 2:
		                renderer.material.shader = Shader.Find("EasyAR/TransparentVideo");
		                Type = VideoType.TransparentChannel;
		                break;
		        }
		        
		        this.VideoScaleMode = (ScaleMode)scaleMode;
		        if (this.VideoScaleMode == ScaleMode.Default)
		        {
		        	this.VideoScaleFactorBase = 0.1f;
		        }
		        
				this.VideoScalePlane = ScalePlane.Y;
		        
		        return true;
		    }
		    return false;
		}
		
		// Event Handler
		void SPVideoPlayer_VideoReadyEvent(object sender, System.EventArgs e)
		{
		    // Raised by the base player once the loaded video can play.
		    IsReady = true;
		}

		void SPVideoPlayer_VideoReachEndEvent(object sender, System.EventArgs e)
		{
		    // With EnableLoop true, reaching the end leaves IsEnd false, so a looping video never
		    // reports finished.
		    IsEnd = !EnableLoop;
		}
		
		// We need to reset our IsEnd flag inside overrided Play function
		public bool Play()
		{
		    // Cleared first so that a replay after the end reads as not ended until the next end
		    // event.
		    IsEnd = false;
		    return base.Play();
		}
		

		
		// Helper function to specified absolute path for the files we need
		private string GetVideoPath(SPPVideo_Ver0_0_1 sppVideo)
		{
		    ResourceInfo_Ver0_0_1 res = sppVideo.GetOptimalVideoResInfo();
		    if (res != null)
		    {
		        // Only the first file of the chosen resource is used, resolved to a local path
		        // that must already exist.
		        string path = LocalFileManager.GetResourcePath(res.Files[0]);
		        if (LocalFileManager.CheckFileStatus(path) == FileState.Exist)
		        {
		            return path;
		        }
		    }
		    return null;
		}
		

	}
}
