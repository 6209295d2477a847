using UnityEngine;

public class PathUtil {

    /// <summary>
    /// URL인지 파일명인지 확인하여 적절하게 파일 경로를 만들어준다.
    /// </summary>
	public static string Validate(string path) {
        if (!path.Contains("://")) {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer) {
                // EscapeURL writes spaces as '+', so they are turned into %20 afterwards.
                path = WWW.EscapeURL(path);
                path = path.Replace("+", "%20");
            }
            path = "file://" + path;
        }
        return path;
    }
}
