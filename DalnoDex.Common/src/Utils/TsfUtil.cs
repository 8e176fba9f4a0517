using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TSF.InteropTypes;
using TSF.TypeLib;
using System.Timers;

namespace DalnoDex.Common.Utils
{
    public class TsfUtil : ITfUIElementSink
    {
        private readonly object _lockObject = new();

        /// <summary>
        /// Single shared instance. Creating it runs COM activation, so it must be first touched on
        /// a thread that can host these objects.
        /// </summary>
        public static TsfUtil Instance = new();
        private Guid msImeGuid = new("A76C93D9-5523-4E90-AAFA-4DB112F9AC76");
        private Guid officeImeGuid = new("54EDCC94-1524-4BB1-9FB7-7BABE4F4CA64");
        private LangID japaneseLangID = new LangID((ushort)1041);

        // TF_CreateInputProcessorProfiles
        [DllImport("msctf.dll")]
        public static extern void TF_CreateInputProcessorProfiles([MarshalAs(UnmanagedType.Interface)] out ITfInputProcessorProfileMgr pppbm);

        private ITfInputProcessorProfileMgr? _profileMgr;
        private readonly ITfLangBarMgr _langBarMgr;

        private Timer? _timer;
        protected TsfUtil()
        {
            TF_CreateInputProcessorProfiles(out var profileMgr);
            _profileMgr = profileMgr;

            // Creates the language-bar manager from its CLSID. If that class is missing, the
            // null-forgiving operators give way to an exception here.
            Type? type = Type.GetTypeFromCLSID(new Guid("ebb08c45-6c4a-4fdc-ae53-4eb8c4c7db8e"));
            Object? obj = Activator.CreateInstance(type!);
            _langBarMgr = (ITfLangBarMgr) obj!;
        }

        /// <summary>
        /// Every second, on a thread-pool thread, the preferred Japanese IME is re-activated.
        /// Calling Start twice leaves the first timer running with no reference to it.
        /// </summary>
        public void Start()
        {
            _timer = new Timer();
            _timer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
            _timer.Elapsed += (sender, args) =>
            {
                ActivateMsIme();
            };
            _timer.Start();
        }
  
        public void Stop()
        {
            // Takes the same lock as ActivateMsIme, so a tick already in progress finishes before
            // the profile manager is released.
            lock( _lockObject )
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer = null;
                }
                if (_profileMgr != null)
                {
                    Marshal.ReleaseComObject(_profileMgr);
                    _profileMgr = null;
                }
            }
        }
        private enum ImeType
        {
            None = 0, // ピン止めしない
            MsIME = 1, // 日本語IME
            OfficeIME = 2, // Office IME
        }

        /// <summary>
        /// Returns which of the two known IMEs is active, or None for any other keyboard profile.
        /// </summary>
        private ImeType LoggingCurrentProfile()
        {
            Guid category = Guids.GUID_TFCAT_TIP_KEYBOARD;
            // Throws if Stop has already run and cleared the manager.
            _profileMgr!.GetActiveProfile(ref category, out var profile);
            if (profile.guidProfile == msImeGuid) return ImeType.MsIME;
            if (profile.guidProfile == officeImeGuid) return ImeType.OfficeIME;
            return ImeType.None;
        }

        private class Ime
        {
            public ImeType imeType;
            public TF_INPUTPROCESSORPROFILE profile;
        }

        private Ime? SelectIme()
        {
            if (_profileMgr == null) return null;

            List<Ime> availableImes = new();

            _profileMgr.EnumProfiles(japaneseLangID, out var profiles);

            TF_INPUTPROCESSORPROFILE prof = new TF_INPUTPROCESSORPROFILE();
            uint fetched = 0;
            // Reads one profile at a time until Next stops returning S_OK.
            while (profiles.Next(1, ref prof, ref fetched).Code == 0)
            {
                // 選択可能なプロファイルのみ
                if (((uint)prof.dwFlags & (uint)TF_IPP_FLAG.TF_IPP_FLAG_ENABLED) != 0)
                {
                    if (prof.guidProfile == msImeGuid)
                    {
                        availableImes.Add(new Ime()
                        {
                            imeType = ImeType.MsIME,
                            profile = prof
                        });
                    }
                    if (prof.guidProfile == officeImeGuid)
                    {
                        availableImes.Add(new Ime()
                        {
                            imeType = ImeType.OfficeIME,
                            profile = prof
                        });
                    }
                }
            }

            // The Microsoft IME wins over the Office IME when both are enabled.
            bool existsMsIme = availableImes.Exists(ime => ime.imeType == ImeType.MsIME);
            if (existsMsIme) return availableImes.Find(ime => ime.imeType == ImeType.MsIME);
            bool existsOfficeIme = availableImes.Exists(ime => ime.imeType == ImeType.OfficeIME);
            if (existsOfficeIme) return availableImes.Find(ime => ime.imeType == ImeType.OfficeIME);

            // どちらも存在しなかった場合、キーボードモードは切り替わらない。
            return null;
        }

        public void ActivateMsIme()
        {
            lock ( _lockObject )
            {
                ImeType before = LoggingCurrentProfile();

                var ime = SelectIme();
                // Activation happens only when the chosen IME is not already active, to avoid a
                // call every tick. When no IME is found, the current state is only re-read.
                if (ime == null || before != ime.imeType)
                {
                    // 見付かったものの、現在のIMEでなかったらそれに切り替え
                    if (ime != null)
                    {
                        Guid clsid = ime.profile.clsid;
                        Guid guidProfile = ime.profile.guidProfile;
                        _profileMgr!.ActivateProfile(ime.profile.dwProfileType, ime.profile.langid, ref clsid, ref guidProfile, ime.profile.HKL, TF_IPPMF.TF_IPPMF_DONTCARECURRENTINPUTLANGUAGE);
                    }
                    LoggingCurrentProfile();
                }
                // 言語バーは非表示にする
                _langBarMgr.ShowFloating(TF_SFT.TF_SFT_HIDDEN);
            }
        }

        public HRESULT BeginUIElement(uint dwUIElementId, ref bool pbShow)
        {
            // Tells TSF not to show its own UI for the element.
            pbShow = false;
            return HRESULT.S_OK;
        }

        public HRESULT UpdateUIElement(uint dwUIElementId)
        {
            return HRESULT.S_OK;
        }

        public HRESULT EndUIElement(uint dwUIElementId)
        {
            return HRESULT.S_OK;
        }

    }
}
