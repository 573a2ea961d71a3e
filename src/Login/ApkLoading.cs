/*
 * Drives the loading screen: the first Show instantiates the ApkLoading prefab under UIRoot, and
 * every Show reactivates it, sizes the background to cover the screen and starts a repeating
 * EventQueue timer. SetProgress sets a target, and UpdateProgressSelf moves the slider toward it
 * one step per tick. When the bar reaches 1, a delayed timer calls _Hide, which resets the
 * widgets, deletes both timers and fires the end callback that Show stored.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Assets.Plugins.Scripts.Util;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.PlatForm;

namespace Assets.Plugins.Scripts.Login
{
    public class ApkLoading : Single<ApkLoading>
    {
        private GameObject _loading;
        private Slider _loadBar;
        private GameObject _centerLabel;
        private Text _txtCenter;
        private Text _txtProcessInfo;
        private Text _txtProcessNum;
        private Text _txtNoUse;
        private Text _txtTip;
        private Text _txtVersion;
        private RawImage _backGround;
        private Image _imgProBg;
        private string _loadBg;
        private Action _endCallBackAction;
        /// <summary>
        /// Nonzero only while the progress timer is registered, which stops Show from adding a
        /// second one.
        /// </summary>
        private bool _waitForEnd;
        private uint _timeKey;
        private float _targetPro;
        private float _speed;
        private uint _endTimeKey;
        private RectTransform _uiRootRect;
        private RectTransform _bgRect;
        private RectTransform _imgRect;
        private float _autoSpeed;
        /// <summary>
        /// Once true, the cached fit size stops following the UIRoot size.
        /// </summary>
        private bool _hasAutoFit;    //是否已经计算过背景图的适配
        private float _fitWidth;
        private float _fitHeight;

        public void SetAutoSpeed(float autoSpeed)
        {
            _autoSpeed = autoSpeed;
        }

        public void Show(string loadBg = "", Action endAction = null)
        {
            if (_loading == null)
            {
                // loadBg is taken only on the call that creates the view; later calls keep reusing
                // the stored name.
                _loadBg = loadBg;
                // Creation ends with _Hide, which runs before endAction is stored below, so the
                // new callback is not consumed by it.
                CreateApkLoading();
                if (_loading == null)
                {
                    return;
                }
                ShowRandomTip();
            }
            if (_loading == null)
            {
                return;
            }
            _loading.SetActive(true);
            Vector3 pos = _loading.transform.localPosition;
            // Pushes the view forward on z, and SetAsLastSibling makes it draw after its siblings.
            pos.z = -20000;
            _loading.transform.SetAsLastSibling();
            _loading.transform.localPosition = pos;
            if (!string.IsNullOrEmpty(_loadBg))
            {
                Texture tmpTexture = _backGround.texture;
                _backGround.texture = Resources.Load("FirstRes/Texture/" + _loadBg) as Texture2D;
                // The new background is assigned before the old texture is unloaded.
                Resources.UnloadAsset(tmpTexture);
            }
            else if (_backGround.texture == null)
            {
                _backGround.texture = Resources.Load("FirstRes/Texture/login_bg") as Texture2D;
            }
            //先算出全屏的适配值后就不再计算了，服务器的公告会弹出時有影响
            if (!_hasAutoFit)
            {
                // Adds 50 to the UIRoot size so the background slightly overflows the screen.
                _fitWidth = _uiRootRect.sizeDelta.x + 50;
                _fitHeight = _uiRootRect.sizeDelta.y + 50;
            }
            float fitCent = 1;
            // Wider than the 1334x750 design ratio (about 1.7787): width matches and height
            // scales, e.g. _fitWidth 1650 gives fitCent about 1.2369 and height 928.
            if (Screen.width * 1f / Screen.height > 1.78f)
            {
                fitCent = _fitWidth / 1334;
                _bgRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Convert.ToInt32(_fitWidth));
                _bgRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Convert.ToInt32(750 * fitCent));
                _imgRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Convert.ToInt32(_fitWidth));
            }
            else
            {
                // Otherwise height matches and width scales, e.g. _fitHeight 800 gives fitCent
                // about 1.0667 and width 1423.
                fitCent = _fitHeight / 750;
                _bgRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Convert.ToInt32(1334 * fitCent));
                _bgRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Convert.ToInt32( _fitHeight));
                _imgRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Convert.ToInt32(1334 * fitCent));
            }
            if (null != endAction)
            {
                // A null endAction keeps any callback already pending from an earlier Show.
                _endCallBackAction = endAction;
            }
            if (_timeKey == 0)
            {
                _timeKey = EventQueue.AddTimer(0, 30, UpdateProgressSelf);
            }
            _waitForEnd = false;
            // The fit is frozen only after a Show made while the label reads "加载配置".
            if (_txtProcessInfo.text == "加载配置")
            {
                _hasAutoFit = true;
            }
        }

        public void SetProgress(float rate, bool immediate = false)
        {
            if (_loading != null)
            {
                if (!_loadBar.gameObject.activeSelf)
                {
                    _loadBar.gameObject.SetActive(true);
                }
                _targetPro = Mathf.Clamp01(rate);
                // The remaining distance is split over 30 ticks, e.g. bar 0.2 and rate 0.8 give
                // 0.02 per tick. A lower target gives a step of 0, so the bar never moves back
                // unless immediate is set.
                _speed = (_targetPro - _loadBar.value) / 30;
                _speed = Math.Max(0, _speed);
                if (immediate)
                {
                    _loadBar.value = _targetPro;
                    _txtProcessNum.text = Mathf.RoundToInt(_loadBar.value * 100) + "%";
                }
            }
        }

        public void SetLoadLabel(string str)
        {
            if (_loading != null)
            {
                _txtProcessInfo.text = str;
            }
        }

        public void ReleaseTexture()
        {
            try
            {
                // Any exception from unloading is swallowed.
                Resources.UnloadAsset(_backGround.texture);
            }
            catch (Exception)
            {
            }
        }

        public void ShowCenterLabel(string msg)
        {
            if (_centerLabel != null)
            {
                _centerLabel.gameObject.SetActive(true);
                _txtCenter.text = msg;
            }
        }

        public void HideCenterLabel()
        {
            if (_centerLabel != null)
            {
                _centerLabel.gameObject.SetActive(false);
                _txtCenter.text = string.Empty;
            }
        }

        public void SetProgressImmediate(float rate)
        {
            SetProgress(rate, true);
        }

        public void SetNoUseInfoShow(bool tag)
        {
            _txtNoUse.gameObject.SetActive(tag);
        }

        public void SetClientVersion()
        {
            _txtVersion.text = string.Format("版本号 0.{0}.{1}", SystemConfig.AppVersion, SystemConfig.ResVersion);
            _txtVersion.gameObject.SetActive(true);
        }

        public void Hide()
        {
            _Hide();
        }

        public void ShowRandomTip()
        {
            System.Random rd = new System.Random();
            // Picks a tip uniformly from LoadingTipConst.tipArr, with a new Random seeded on each
            // call.
            string tip = LoadingTipConst.tipArr[rd.Next(LoadingTipConst.tipArr.Length)];
            SetTipLabel(tip);
        }

        public void SetTipLabel(string str)
        {
            if (_loading != null)
            {
                _txtTip.text = str;
            }
        }

        public void ShowProgress(string msg, float curProgress, Action endAction = null)
        {
            Show(string.Empty, endAction);
            SetLoadLabel(msg);
            SetProgress(curProgress);
        }

        public void UpdateLoadingBg(Texture2D texture)
        {
            _backGround.texture = texture;
        }
        void CreateApkLoading()
        {
            _loading = Instantiate(Resources.Load("FirstRes/UI/APKLoading/ApkLoading")) as GameObject;
            if (_loading != null)
            {
                _loading.transform.SetParent(GameObject.Find("UIRoot").transform);
                _loading.transform.localPosition = Vector3.zero;
                _loading.transform.localScale = Vector3.one;
                // The child names must match the prefab; each lookup result is used without a null
                // check.
                _centerLabel = GameObjectUtil.GetChildObjByName(_loading.transform, "CenterLabel");
                _backGround = GameObjectUtil.GetChildComponent(_loading.transform, "Tex_Bg", "RawImage") as RawImage;
                _loadBar = GameObjectUtil.GetChildComponent(_loading.transform, "ProBar", "Slider") as Slider;
                // A disabled Slider ignores user input while its value can still be set from code.
                _loadBar.enabled = false;
                _txtCenter = GameObjectUtil.GetChildComponent(_loading.transform, "Txt_Center", "Text") as Text;
                _txtProcessNum = GameObjectUtil.GetChildComponent(_loading.transform, "Txt_ProcessNum", "Text") as Text;
                _txtProcessInfo = GameObjectUtil.GetChildComponent(_loading.transform, "Txt_ProcessInfo", "Text") as Text;
                _txtNoUse = GameObjectUtil.GetChildComponent(_loading.transform, "Txt_NoUse", "Text") as Text;
                _txtTip = GameObjectUtil.GetChildComponent(_loading.transform, "Txt_Tip", "Text") as Text;
                _txtVersion = GameObjectUtil.GetChildComponent(_loading.transform, "Txt_Version", "Text") as Text;
                _txtVersion.gameObject.SetActive(false);
                _imgProBg = GameObjectUtil.GetChildComponent(_loading.transform, "ImgProBg", "Image") as Image;
                _uiRootRect = Main.uiRoot.GetComponent<RectTransform>();
                _bgRect = _backGround.gameObject.GetComponent<RectTransform>();
                _imgRect = _imgProBg.gameObject.GetComponent<RectTransform>();
				
				Texture tmpTexture = _backGround.texture;
                // A 1334x750 "loading_bg" texture from PlatFormInfo replaces the prefab's
                // background only when one is returned.
                Texture2D loadingTexture = PlatFormInfo.GetJavaTexture2D("loading_bg", 1334, 750);
                if (null != loadingTexture)
                {
                    _backGround.texture = loadingTexture;
                }
                Resources.UnloadAsset(tmpTexture);

                _Hide();
            }
        }

        string GetRandomTipTextureName()
        {
            string[] tipArr = { "loading_lxdl", "loading_schl", "loading_scsb" };
            // The integer Range excludes its maximum, so index is 0, 1 or 2.
            int index = UnityEngine.Random.Range(0, tipArr.Length);
            return tipArr[index];
        }

        void UpdateProgressSelf()
        {
            // While auto-creeping is on, the bar stops somewhere in [0.95, 1) until a real target
            // of 1 arrives, so creeping alone never completes it.
            if (_autoSpeed > 0.000001f
                && _loadBar.value >= 0.95
                && _loadBar.value < 1
                && _targetPro < 1)
            {
                _speed = 0;
            }
            else
            {
                _loadBar.value += _speed;
                if (_loadBar.value >= _targetPro)
                {

                    // After reaching the target, the bar keeps advancing by _autoSpeed each tick,
                    // or stops if that is 0.
                    _speed = _autoSpeed;
                }
            }
            _txtProcessNum.text = Mathf.RoundToInt(_loadBar.value * 100) + "%";
            // 加载进度结束后隐藏界面
            if (_loadBar.value >= 1 && _endTimeKey == 0)
            {
                // One 100 ms hide timer only; _endTimeKey is reset by ClearTimeKey.
                _endTimeKey = EventQueue.AddTimer(100, 0, _Hide);
            }
        }

        public void _Hide()
        {
            if (_loading != null)
            {
                // Resets the bar to 0 and clears the labels, so the next Show starts from an empty
                // state.
                _loading.SetActive(false);
                _loadBar.gameObject.SetActive(false);
                _centerLabel.gameObject.SetActive(false);
                _loadBar.value = 0;
                _txtProcessNum.text = "0%";
                _txtProcessInfo.text = string.Empty;
            }
            ClearTimeKey();
            // Callback runs after timers are cleared and is nulled before it runs, so it fires at
            // most once per Show and may set a new one.
            DoCallback();
        }

        void DoCallback()
        {
            if (null != _endCallBackAction)
            {
                Action endAction = _endCallBackAction;
                _endCallBackAction = null;
                endAction();
            }
        }

        public void Dispose()
        {
            if (_loading != null)
            {
                _loading.SetActive(false);
                // Destroys the view but leaves _loading and the widget fields set.
                GameObject.DestroyImmediate(_loading);
            }
            ClearTimeKey();
        }

        /// <summary>
        /// Deletes both timers and zeroes their keys, so the next Show and the next completion can
        /// register fresh timers.
        /// </summary>
        void ClearTimeKey()
        {
            EventQueue.DelTimer(_timeKey);
            EventQueue.DelTimer(_endTimeKey);
            _timeKey = 0;
            _endTimeKey = 0;
            _speed = 0;
            // Clearing the target and speed stops a leftover step from moving the bar after it is
            // shown again.
            _targetPro = 0;
        }
    }
}
