/*
 * Keeps the server IP, the port and a project config path as inspector strings, reached through
 * Instance, which each Awake points at itself.
 */
using UnityEngine;

namespace HMXR_Authorization
{
    /// <summary>
    /// 服务器地址：插件窗口和更新窗口从这里拼出静态服务器的地址
    /// </summary>
    public class AuthorizationManager : MonoBehaviour
    {
        public static AuthorizationManager Instance;

        public string serverIP = "";
        public string serverPort = "";
        public string isvrPrjConfigPath = "";

        private void Awake()
        {
            Instance = this;
        }
    }
}
