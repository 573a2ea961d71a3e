/*
 * Draws a full-screen loading overlay with Unity's immediate-mode GUI: a texture, a box, a loading
 * label and the percentage read each frame from LoadingView.Instance.currentProcess.
 */
using UnityEngine;
using Assets.Plugins.Scripts.Util;

namespace Assets.Plugins.Scripts.LoadingView
{
    public class LoadingScript : MonoBehaviour
    {
        public Texture2D textureToDisplay;

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        void Awake()
        {
            // Keeps this object alive across scene loads.
            DontDestroyOnLoad(transform.gameObject);
        }

        void OnGUI()
        {
            // textureToDisplay must be set before OnGUI runs, since its width and height are read
            // every frame.
            GUI.Label(new Rect(0F, 0F, textureToDisplay.width, textureToDisplay.height), textureToDisplay);
            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), string.Empty);
            GUI.Label(new Rect(Screen.width / 2, Screen.height / 2, 120, 40), "加载中...");
            GUI.Label(new Rect(Screen.width / 2 + 10, Screen.height / 2 + 30, 100, 40), LoadingView.Instance.currentProcess + "%");
        }
    }
}
