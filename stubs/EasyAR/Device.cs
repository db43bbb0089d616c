// Stand-in for the EasyAR SDK: the camera's view of the world. The program that plays the Unity
// player calls these when its user says what the camera sees (an image target, a code, a cloud
// hit); they raise the SDK's events as the camera would. Nothing is raised while the engine is
// paused.
using System;
using System.Collections.Generic;
using System.Text;

namespace EasyAR
{
    public static class Device
    {
        /// <summary>
        /// The camera sees the image target whose GameObject is named name (the ie id). Only
        /// targets loaded into a tracking tracker are found, and a target already found is not
        /// found again. True when a target was found.
        /// </summary>
        public static bool Found(string name)
        {
            if (Engine.IsPaused)
            {
                return false;
            }
            bool any = false;
            foreach (ImageTargetBaseBehaviour target in Match(name))
            {
                if (target.IsFound)
                {
                    continue;
                }
                any = true;
                target.RaiseTargetFound();
                foreach (ARCameraBaseBehaviour camera in ARBuilder.Instance.ARCameraBehaviours.ToArray())
                {
                    camera.RaiseTargetFound(target, target.Target);
                }
            }
            return any;
        }

        /// <summary>
        /// The camera loses the image target whose GameObject is named name. Only a found target
        /// of a tracking tracker is lost. True when a target was lost.
        /// </summary>
        public static bool Lost(string name)
        {
            if (Engine.IsPaused)
            {
                return false;
            }
            bool any = false;
            foreach (ImageTargetBaseBehaviour target in Match(name))
            {
                if (!target.IsFound)
                {
                    continue;
                }
                any = true;
                target.RaiseTargetLost();
                foreach (ARCameraBaseBehaviour camera in ARBuilder.Instance.ARCameraBehaviours.ToArray())
                {
                    camera.RaiseTargetLost(target, target.Target);
                }
            }
            return any;
        }

        /// <summary>
        /// A code with this text is in front of the camera. While any QR code scanner scans, every
        /// AR camera raises TextMessage. True when a scanner was scanning.
        /// </summary>
        public static bool Scan(string text)
        {
            if (Engine.IsPaused)
            {
                return false;
            }
            bool scanning = false;
            foreach (DeviceUserAbstractBehaviour user in ARBuilder.Instance.DeviceUsers)
            {
                QRCodeScannerBaseBehaviour scanner = user as QRCodeScannerBaseBehaviour;
                if (scanner != null && scanner.IsScanning)
                {
                    scanning = true;
                }
            }
            if (!scanning)
            {
                return false;
            }
            foreach (ARCameraBaseBehaviour camera in ARBuilder.Instance.ARCameraBehaviours.ToArray())
            {
                camera.RaiseTextMessage(text);
            }
            return true;
        }

        /// <summary>
        /// The cloud recognises a target whose meta data is metaJson. Every cloud recognizer that
        /// detects raises CloudUpdate with Status.Detected and one ImageTarget whose MetaData is the
        /// Base64 of the UTF-8 bytes of metaJson. True when a recognizer was detecting.
        /// </summary>
        public static bool Cloud(string metaJson)
        {
            if (Engine.IsPaused)
            {
                return false;
            }
            string metaData = Convert.ToBase64String(Encoding.UTF8.GetBytes(metaJson ?? string.Empty));
            bool any = false;
            foreach (DeviceUserAbstractBehaviour user in ARBuilder.Instance.DeviceUsers.ToArray())
            {
                CloudRecognizerBaseBehaviour recognizer = user as CloudRecognizerBaseBehaviour;
                if (recognizer == null || !recognizer.IsDetecting)
                {
                    continue;
                }
                any = true;
                List<ImageTarget> targets = new List<ImageTarget>();
                targets.Add(new ImageTarget("cloud", metaData));
                recognizer.RaiseCloudUpdate(CloudRecognizerBaseBehaviour.Status.Detected, targets);
            }
            return any;
        }

        private static List<ImageTargetBaseBehaviour> Match(string name)
        {
            List<ImageTargetBaseBehaviour> result = new List<ImageTargetBaseBehaviour>();
            foreach (ImageTrackerBaseBehaviour tracker in ARBuilder.Instance.ImageTrackerBehaviours)
            {
                if (!tracker.IsTracking)
                {
                    continue;
                }
                foreach (ImageTargetBaseBehaviour target in tracker.LoadedTargets)
                {
                    if (target.gameObject.name == name && !result.Contains(target))
                    {
                        result.Add(target);
                    }
                }
            }
            return result;
        }
    }
}
