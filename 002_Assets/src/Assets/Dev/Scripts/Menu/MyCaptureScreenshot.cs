/*
 * Renders the scene camera into PNG thumbnails stored per project under
 * Application.persistentDataPath. It also loads those files into UI Images and deletes a project's
 * folder. Files are named "ProjectID<n>.png", "MacroID<m>.png" or "ActionID<m>.png" inside
 * "<persistent>/ProjectID<n>". getProjectPath creates that folder whenever it is called, so
 * building any of these paths also creates the directory. The three screenshot methods differ only
 * in file name, and each captures a 275 by 291 area starting at the origin.
 */
using UnityEngine;
using System.IO;

namespace ScreenShot
{
    public class MyCaptureScreenshot : MonoBehaviour
    {
        public Camera sceneCamera;

        /// <summary>
        /// Deletes subfolders first, then files, then the folder itself. DirectoryInfo.Delete
        /// without the recursive flag throws on a folder that is not empty.
        /// </summary>
        private static void deleteDirs(DirectoryInfo dirs)
        {
            if (dirs == null || !dirs.Exists)
            {
                return;
            }

            DirectoryInfo[] dirInfos = dirs.GetDirectories();
            if (dirInfos != null)
            {
                for (int j = 0; j < dirInfos.Length; j++)
                {
                    if (dirInfos[j] != null)
                    {
                        deleteDirs(dirInfos[j]);
                    }
                }

                dirInfos = null;
            }

            FileInfo[] fileInfos = dirs.GetFiles();
            if (fileInfos != null)
            {
                for (int i = 0; i < fileInfos.Length; i++)
                {
                    if (fileInfos[i] != null)
                    {
                        Debug.Log("删除文件:" + fileInfos[i].FullName + "__over");
                        fileInfos[i].Delete();
                        fileInfos[i] = null;
                    }
                }
                fileInfos = null;
            }

            Debug.Log("删除文件夹:" + dirs.FullName + "__over");
            dirs.Delete();
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        /**
         * path:    文件夹的路径
         * FolderName:  文件夹名称
         * 在路径下创建文件名为FolderName的文件夹，并且返回该文件夹的全路径
         * **/

        public static string CreateFolder(string path, string FolderName)
        {
            // The two parts are joined with no separator, so FolderName must start with "/".
            // CreateDirectory also creates missing parent folders.
            string p = path + FolderName;
            if (!Directory.Exists(p))
            {
                Directory.CreateDirectory(p);
            }

            return p;
        }

        public static void deleteProjectPath(int projectID)
        {
            // getProjectPath creates the folder if it is missing, so this call then removes the
            // whole project folder and everything in it.
            string iPath = getProjectPath(projectID);
            if (Directory.Exists(iPath))
            {
                DirectoryInfo dir = new DirectoryInfo(iPath);
                deleteDirs(dir);
            }
        }

        //项目截图文件路径
        public static string getProjectImagePath(int projectID)
        {
            string p = getProjectPath(projectID) + "/ProjectID" + projectID + ".png";
            return p;
        }

        public static string getMacroImagePath(int prjectID, int macroID)
        {
            string imagPath = getProjectPath(prjectID);

            string pc = imagPath + "/MacroID" + macroID + ".png";
            return pc;
        }

        public static string getActionImagePath(int prjectID, int actionID)
        {
            string imagPath = getProjectPath(prjectID);

            string pc = imagPath + "/ActionID" + actionID + ".png";
            return pc;
        }

        private void CaptureCamera(Camera camera, Rect rect, string savePath)
        {
            // The camera's "shotbg" child is active only while the capture runs.
            camera.transform.Find("shotbg").gameObject.SetActive(true);
            // 创建一个RenderTexture对象
            RenderTexture rt = new RenderTexture((int) rect.width, (int) rect.height, 1);
            // 临时设置相关相机的targetTexture为rt, 并手动渲染相关相机
            camera.targetTexture = rt;
            // Render draws the camera into rt. Making rt the active render texture makes
            // ReadPixels read from it instead of the screen.
            camera.Render();
            RenderTexture.active = rt;
            // 读取屏幕像素信息并存储为纹理数据，
            Texture2D screenShot =
                new Texture2D((int) rect.width, (int) rect.height, TextureFormat.RGB24, false);
            // Copies rect from the active render texture into the texture at pixel (0, 0).
            screenShot.ReadPixels(rect, 0, 0);
            screenShot.Apply();

            // Resets the camera target and the active texture before rt is destroyed, so neither
            // still refers to it.
            camera.targetTexture = null; // 关键1：必须
            RenderTexture.active = null; // 关键2：可能不需要
            Destroy(rt);

            byte[] bytes = screenShot.EncodeToPNG();
            // WriteAllBytes replaces any existing file, so a new capture overwrites the old
            // thumbnail.
            File.WriteAllBytes(savePath, bytes);
            Destroy(screenShot);
            Debug.Log(string.Format("截屏了一张照片: {0}", savePath));
            camera.transform.Find("shotbg").gameObject.SetActive(false);
        }

        public void ProjectScreenShot(int projectID)
        {
            Rect rect = new Rect();
            rect.position = new Vector2(0.0f, 0.0f);
            rect.size = new Vector2(275, 291);
            string pc = getProjectImagePath(projectID);
            CaptureCamera(sceneCamera, rect, pc);
        }

        public void MacroScreenShot(int projectID, int macroID)
        {
            Rect rect = new Rect();
            rect.position = new Vector2(0.0f, 0.0f);
            rect.size = new Vector2(275, 291);
            string pathFile = getMacroImagePath(projectID, macroID);
            CaptureCamera(sceneCamera, rect, pathFile);
        }

        public void ActionScreenShot(int projectID, int actionID)
        {
            Rect rect = new Rect();
            rect.position = new Vector2(0.0f, 0.0f);
            rect.size = new Vector2(275, 291);

            string pathFile = getActionImagePath(projectID, actionID);
            CaptureCamera(sceneCamera, rect, pathFile);
        }

        public static bool showImageToImageObject(UnityEngine.UI.Image obj, string imageFile)
        {
            FileInfo file = new FileInfo(imageFile);
            bool isExists = file.Exists;
            if (!isExists)
            {
                return false;
            }

            string imgAdress = "file://" + imageFile;
            WWW www = new WWW(imgAdress);
            while (!www.isDone) { }
            Texture2D texture2d = www.texture;
            Sprite m = Sprite.Create(texture2d,
                new Rect(0, 0, texture2d.width, texture2d.height), new Vector2(0.5f, 0.5f));
            obj.sprite = m;
            return true;
        }

        public void OnGUI()
        {
        }

        public static string getProjectPath(int projectID)
        {
            string path = Application.persistentDataPath;
            // The leading "/" supplies the path separator. Project 3 gives
            // "<persistent>/ProjectID3".
            string p = CreateFolder(path, "/ProjectID" + projectID);
            return p;
        }
    }
}
