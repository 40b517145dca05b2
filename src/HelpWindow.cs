using UnityEngine;
using UnityEngine.UI;

public class HelpWindow : MonoBehaviour
{

    /// <summary>
    /// Public, so the inspector value replaces this default.
    /// </summary>
    public string helpDocUrl= "http://203.0.113.10:9800/Static/Helps/EditorHelp.html";
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    public void OpenHelpDocument()
    {
        Application.OpenURL(helpDocUrl);
    }
}
