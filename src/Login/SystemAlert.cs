/*
 * Shows one shared modal alert created from the SystemAlert prefab under UIRoot, in one of two
 * layouts: a centered single button, or a sure and a cancel button. Show stores the sure and
 * cancel handlers in fields; a click goes through OnClickBtn, which copies them, hides the alert
 * and clears them, then runs only the handler that matches the button. Each Show replaces the
 * previous handlers, so only the latest pair can fire.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Plugins.Scripts.Util;

namespace Assets.Plugins.Scripts.Login
{
    public class SystemAlert : Single<SystemAlert>
    {
        private GameObject _alert;
        private Text _centerLabel;
        private Button _btnSure;
        private Button _btnCancel;
        private Button _btnCenter;
        private Text _btnSureLabel;
        private Text _btnCancelLabel;
        private Text _btnCenterLabel;
        private bool _isShowing;
        private Action _sureHandler;
        private Action _cancelHandler;

        #region public method
        /// <summary>
        /// This short overload always uses the single centered button with no cancel handler.
        /// </summary>
        public void Show(string msg, Action sure = null, string label = "确定")
        {
            Show(msg, sure, null, label, "取消", true, TextAnchor.MiddleCenter);
        }
        public void Show(string msg, Action sure, Action cancel, string sureLabel = "确定", string cancelLabel = "取消", bool onlySure = false, TextAnchor align = TextAnchor.MiddleCenter)
        {
            // Creates the alert on first use and reuses it afterwards.
            _isShowing = true;
            if (_alert == null)
            {
                CreateAlert();
            }
            _alert.gameObject.SetActive(true);
            _alert.transform.SetAsLastSibling();
            // Moves the alert forward on z and, with SetAsLastSibling, draws it after its
            // siblings.
            _alert.gameObject.transform.localPosition = new Vector3(0, 0, -10000);
            _sureHandler = sure;
            _cancelHandler = cancel;
            // A non-empty SystemConfig.gmUrl is added on a new line after every message.
            if (SystemConfig.gmUrl != string.Empty)
            {
                msg = msg + '\n' + SystemConfig.gmUrl;
            }
            _centerLabel.text = msg;
            _centerLabel.alignment = align;
            // onlySure shows only the center button, which takes sureLabel as its text; otherwise
            // only the sure and cancel pair is shown.
            _btnSure.gameObject.SetActive(!onlySure);
            _btnCancel.gameObject.SetActive(!onlySure);
            _btnCenter.gameObject.SetActive(onlySure);
            _btnSureLabel.text = sureLabel;
            _btnCancelLabel.text = cancelLabel;
            _btnCenterLabel.text = sureLabel;
        }

        /// <summary>
        /// Passing false keeps the handlers.
        /// </summary>
        public void Hide(bool needClearCallBack = true)
        {
            if (_alert != null)
            {
                _alert.gameObject.SetActive(false);
                // Handlers are cleared only if the alert exists.
                if (needClearCallBack)
                {
                    _sureHandler = null;
                    _cancelHandler = null;
                }
            }
        }
        #endregion

        #region private method
        void CreateAlert()
        {
            _alert = Instantiate(Resources.Load("FirstRes/UI/SystemAlert/SystemAlert")) as GameObject;
            if (_alert != null)
            {
                _alert.transform.SetParent(GameObject.Find("UIRoot").transform);
                _alert.transform.localPosition = Vector3.zero;
                _alert.transform.localScale = Vector3.one;
                _alert.transform.localEulerAngles = Vector3.zero;
                _centerLabel = GameObjectUtil.GetChildComponent(_alert.transform, "Txt_Center", "Text") as Text;
                _btnSure = GameObjectUtil.GetChildComponent(_alert.transform, "Btn_Sure", "Button") as Button;
                _btnCancel = GameObjectUtil.GetChildComponent(_alert.transform, "Btn_Cancel", "Button") as Button;
                _btnCenter = GameObjectUtil.GetChildComponent(_alert.transform, "Btn_Center", "Button") as Button;
                _btnSureLabel = GameObjectUtil.GetChildComponent(_alert.transform, "TxtSure", "Text") as Text;
                _btnCancelLabel = GameObjectUtil.GetChildComponent(_alert.transform, "TxtCancel", "Text") as Text;
                _btnCenterLabel = GameObjectUtil.GetChildComponent(_alert.transform, "TxtCenter", "Text") as Text;
                // The listeners are added once, at creation, so showing the alert again never
                // stacks duplicates.
                _btnSure.onClick.AddListener(() =>
                {
                    OnClickBtn(_btnSure.gameObject);
                });
                _btnCancel.onClick.AddListener(() =>
                {
                    OnClickBtn(_btnCancel.gameObject);
                });
                _btnCenter.onClick.AddListener(()=>
                {
                    OnClickBtn(_btnCenter.gameObject);
                });
            }
        }

        void OnClickBtn(GameObject obj)
        {
            _isShowing = false;
            Action sureHandler = _sureHandler;
            Action cancelHandler = _cancelHandler;
            // Hidden and cleared before the handler runs, so a handler may open a new alert with
            // its own handlers.
            Hide();
            // The center and sure buttons both run the sure handler; only the cancel button runs
            // the cancel handler.
            if (obj == _btnSure.gameObject || obj == _btnCenter.gameObject)
            {
                if (null != sureHandler)
                {
                    sureHandler();
                }
            }
            else
            {
                if (null != cancelHandler)
                {
                    cancelHandler();
                }
            }
        }
        #endregion
    }
}
