using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Меню с настройками: громкость, затемнение, пауза по кнопке, сохранение настроек.
///
/// Объекты меню создаёт билдер (Tools → MagicCafe → Собрать меню настроек);
/// класс ничего не создаёт в сцене сам — только находит и связывает их.
///
/// Вешать на любой объект в сцене (можно на сам канвас меню).
/// </summary>
[DisallowMultipleComponent]
public class SettingsMenu : MonoBehaviour
{
    /// <summary>Сохранение настроек в PlayerPrefs (чистая логика, используется ползунком и при старте игры).</summary>
    public static class Sound
    {
        /// <summary>
        /// The key stores the volume as a 0–1 fraction, the same range the setter clamps to.
        /// </summary>
        public const string VolumeKey = "Settings.Volume";
        public const float DefaultVolume = 0.8f;

        public static float Volume
        {
            // Clamped on read too, so a value set on AudioListener elsewhere still reports within
            // 0–1.
            get { return Mathf.Clamp01(AudioListener.volume); }
            set { AudioListener.volume = Mathf.Clamp01(value); }
        }

        /// <summary>Загрузить сохранённую громкость и сразу применить.</summary>
        public static float Load()
        {
            // With no saved key the default 0.8 is used. A stored value is clamped by the setter,
            // so a saved 1.5 plays and returns as 1.
            Volume = PlayerPrefs.HasKey(VolumeKey)
                ? PlayerPrefs.GetFloat(VolumeKey, DefaultVolume)
                : DefaultVolume;
            // Returns the clamped value that was applied, not the raw stored one.
            return Volume;
        }

        public static void SetVolume(float value)
        {
            Volume = value;
        }

        public static void Save()
        {
            PlayerPrefs.SetFloat(VolumeKey, Volume);
        }

        public static void ResetToDefault()
        {
            SetVolume(DefaultVolume);
            Save();
        }
    }

    [Header("Клавиша")]
    [Tooltip("Клавиша открытия/закрытия меню (с новым Input System работает Escape).")]
    public KeyCode toggleKey = KeyCode.Escape;

    [Header("Поведение")]
    [Tooltip("Ставить игру на паузу, пока меню открыто.")]
    public bool pauseGame = true;

    [Header("Объекты меню (создаёт билдер)")]
    [Tooltip("Корневой объект меню (затемнение + панель). Создаётся билдером.")]
    public GameObject menuRoot;
    [Tooltip("Ползунок громкости (Scrollbar). Создаётся билдером.")]
    public Scrollbar volumeScrollbar;
    [Tooltip("Текст с процентом громкости (TextMeshPro) рядом с ползунком.")]
    public TMPro.TMP_Text volumeValue;

    [Header("Отладка")]
    public bool debugLogs;

    /// <summary>Открыто ли сейчас меню (чтобы не мешать игре).</summary>
    public static bool IsOpen { get; private set; }

    private MouseLookCamera _camera;
    private bool _cameraWasEnabled;
    private float _timeScaleBefore = 1f;
    private bool _paused;
    private SkillBar _skillBar;
    private bool _skillBarWasEnabled;

    private void Awake()
    {
        AutoWire();

        // Все объекты меню создаёт билдер. Здесь только связки.
        if (menuRoot == null || volumeScrollbar == null)
        {
            Debug.LogError("[SettingsMenu] Не найдены объекты меню. Создай их: Tools → MagicCafe → Собрать меню настроек.");
            // Disabling the component stops Update, so Escape does nothing until the menu objects
            // exist.
            enabled = false;
            return;
        }

        // Применяем сохранённую громкость ещё до первого кадра.
        float volume = Sound.Load();
        // Set without notify so OnVolumeChanged does not fire and save again during startup.
        volumeScrollbar.SetValueWithoutNotify(volume);
        RefreshVolumeLabel(volume);

        // Меню закрыто по умолчанию.
        SetOpen(false, force: true);
    }

    private void OnDestroy()
    {
        // Если сцена закрылась, пока меню было открыто — вернуть игру.
        RestoreGame();
        // Any restore happens first, so the scene is left unpaused with camera and skill bar back
        // as they were.
        Sound.Save();
    }

    private void OnApplicationQuit()
    {
        Sound.Save();
    }

    private void Update()
    {
        if (CheckToggleKey())
        {
            Toggle();
        }
    }

    // ====== Открытие / закрытие ======

    public void Toggle()
    {
        SetOpen(!IsOpen);
    }

    public void Open()
    {
        SetOpen(true);
    }

    public void Close()
    {
        SetOpen(false);
    }

    private void SetOpen(bool open, bool force = false)
    {
        // force skips the same-state check. IsOpen is static and can already be false, so without
        // force the menu root would stay active at startup.
        if (!force && IsOpen == open)
        {
            return;
        }

        IsOpen = open;

        if (menuRoot != null)
        {
            menuRoot.SetActive(open);
        }

        if (open)
        {
            FreezeGame();
        }
        else
        {
            RestoreGame();
        }

        if (debugLogs)
        {
            Log(open ? "Меню открыто." : "Меню закрыто.");
        }
    }

    // ====== Заморозка / возврат игры ======

    private void FreezeGame()
    {
        // Заморозить время.
        if (pauseGame && !_paused)
        {
            // The _paused guard keeps a second freeze from storing 0 as the time scale to come
            // back to.
            _timeScaleBefore = Time.timeScale;
            Time.timeScale = 0f;
            _paused = true;
        }

        // Выключить управление камерой.
        if (_camera == null)
        {
            _camera = FindFirstObjectByType<MouseLookCamera>();
        }
        if (_camera != null)
        {
            // The prior enabled state is kept so closing brings back a camera that was already off
            // as off, not on.
            _cameraWasEnabled = _camera.enabled;
            _camera.enabled = false;
        }

        // Выключить панель навыков на время паузы.
        if (_skillBar == null)
        {
            _skillBar = FindFirstObjectByType<SkillBar>();
        }
        if (_skillBar != null)
        {
            _skillBarWasEnabled = _skillBar.enabled;
            _skillBar.enabled = false;
        }
    }

    private void RestoreGame()
    {
        // The time scale is only touched if this menu paused it, so closing never overrides a
        // scale set by something else.
        if (_paused)
        {
            Time.timeScale = _timeScaleBefore;
            _paused = false;
        }

        if (_camera != null)
        {
            _camera.enabled = _cameraWasEnabled;
        }

        // Вернуть управление навыками «как было до паузы».
        if (_skillBar != null)
        {
            _skillBar.enabled = _skillBarWasEnabled;
        }
    }

    // ====== Новый Input System ======

    private bool CheckToggleKey()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null)
        {
            // With no keyboard the menu never toggles from input; Open/Close still work.
            return false;
        }

        return keyboard.escapeKey.wasPressedThisFrame;
    }

    // ====== Громкость ======

    /// <summary>Колбэк ползунка громкости.</summary>
    public void OnVolumeChanged(float value)
    {
        Sound.SetVolume(value);
        Sound.Save();
        RefreshVolumeLabel(value);
    }

    /// <summary>Сброс громкости к значению по умолчанию.</summary>
    public void OnVolumeReset()
    {
        // The slider is set silently, then the change is applied once by hand, so volume is saved
        // a single time.
        volumeScrollbar.SetValueWithoutNotify(Sound.DefaultVolume);
        OnVolumeChanged(Sound.DefaultVolume);
    }

    private void RefreshVolumeLabel(float value)
    {
        if (volumeValue != null)
        {
            // 0.8 shows as "80%", and 0.456 rounds to "46%".
            volumeValue.text = Mathf.RoundToInt(value * 100f) + "%";
        }
    }

    // ====== Выход ======

    /// <summary>Кнопка «Выйти из игры» — закрыть приложение.</summary>
    public void OnExitClick()
    {
        Log("Выход из игры.");
        Sound.Save();
        // PlayerPrefs are written to disk before quitting. In the editor Application.Quit does
        // nothing.
        PlayerPrefs.Save();
        Application.Quit();
    }

    // ====== Связка с объектами меню ======

    private void AutoWire()
    {
        // Fields are overwritten only when a child is found; otherwise inspector links are kept.
        Transform menu = transform.Find("Меню");
        if (menu != null)
        {
            menuRoot = menu.gameObject;
        }

        Transform panel = transform.Find("Меню/Панель");
        if (panel == null)
        {
            return;
        }

        // Either child path is accepted, and the first match wins.
        Transform scrollbar = panel.Find("Громость/Скроллбар") ?? panel.Find("Громкость/Ползунок");
        if (scrollbar != null)
        {
            Scrollbar field = scrollbar.GetComponent<Scrollbar>();
            if (field != null)
            {
                volumeScrollbar = field;
            }
        }

        Transform value = panel.Find("Громкость/Значение");
        TMPro.TMP_Text valueText = value != null ? value.GetComponent<TMPro.TMP_Text>() : null;
        if (valueText != null)
        {
            volumeValue = valueText;
        }
    }

    private void Log(string msg)
    {
        if (!debugLogs)
        {
            return;
        }

        Debug.Log("[SettingsMenu] " + msg);
    }
}
