/*
 * Keeps one lazily created loading object and the percentage that LoadingScript draws each frame.
 */
using UnityEngine;
using Assets.Plugins.Scripts.Util;

namespace Assets.Plugins.Scripts.LoadingView
{
    public class LoadingView :Single<LoadingView>
    {

        public int currentProcess;
        GameObject _loadingView = null;

        public void Show()
        {
            if (_loadingView == null)
            {
                // Loads and instantiates the "LoadingView" prefab only once; later calls reuse it.
                Object obj = Resources.Load("LoadingView", typeof(GameObject));
                _loadingView = Instantiate(obj) as GameObject;
            }
            currentProcess = 0;
            if (_loadingView != null)
            {
                _loadingView.gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            if (_loadingView)
            {
                _loadingView.gameObject.SetActive(false);
            }
        }

        public void SetProcess(int process)
        {
            currentProcess = process;

            // Only exactly 100 hides the view; 101 or more sets the value but leaves it shown.
            if (process == 100)
            {
                Hide();
            }
        }
    }
}
