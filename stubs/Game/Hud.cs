// Stand-in for the game's screens: the message HUD, the console with its commands, and the
// chat, text input, menu, inventory and map screens that keys must not reach while open.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;

    /// <summary>Seconds a top-left message stays on screen.</summary>
    private const float ShowTime = 4f;

    public enum MessageType { TopLeft = 1, Center = 2 }

    public class MsgData
    {
        public Sprite m_icon;
        public string m_text;
        public int m_amount;
    }

    public Queue<MsgData> m_msgQeue = new Queue<MsgData>();
    public MsgData currentMsg;
    public float m_msgQueueTimer;
    public Text m_messageText;
    private string _shown = "";

    private void Awake()
    {
        instance = this;
        var text = new GameObject("TopLeftMessage");
        text.transform.SetParent(transform, false);
        m_messageText = text.AddComponent<Text>();
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        if (type == MessageType.Center) Debug.LogHandler("[Center] " + text);
        else m_msgQeue.Enqueue(new MsgData { m_text = text, m_amount = amount, m_icon = icon });
    }

    /// <summary>Shows queued top-left messages one at a time; what appears on screen is printed.</summary>
    private void Update()
    {
        m_msgQueueTimer += Time.deltaTime;
        if (currentMsg != null && m_msgQueueTimer >= ShowTime)
        {
            currentMsg = null;
            m_messageText.text = _shown = "";
        }
        if (currentMsg == null && m_msgQeue.Count > 0)
        {
            currentMsg = m_msgQeue.Dequeue();
            m_msgQueueTimer = 0f;
            m_messageText.text = _shown = currentMsg.m_text;
            Debug.LogHandler("[TopLeft] " + _shown);
        }
        else if (m_messageText.text != _shown)
        {
            _shown = m_messageText.text;
            Debug.LogHandler("[TopLeft] " + _shown);
        }
    }
}

public class Console : MonoBehaviour
{
    public static Console instance;

    /// <summary>Every command by name, with the code that runs it.</summary>
    public static readonly Dictionary<string, Action<string[]>> m_commands = new Dictionary<string, Action<string[]>>();

    private bool m_visible;

    private void Awake() => instance = this;

    public static bool IsVisible() => instance && instance.m_visible;

    public void Print(string text) => Debug.LogHandler("[Console] " + text);

    /// <summary>Runs a line typed into the console.</summary>
    public void TryRunCommand(string text)
    {
        string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        if (m_commands.TryGetValue(parts[0], out Action<string[]> run)) run(parts[1..]);
        else Print("Unknown command " + parts[0]);
    }

    /// <summary>F5 opens and closes the console.</summary>
    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.F5)) m_visible = !m_visible;
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;

    public bool HasFocus() => false;
}

public static class TextInput
{
    public static bool IsVisible() => false;
}

public static class Menu
{
    public static bool IsVisible() => false;
}

public static class InventoryGui
{
    public static bool IsVisible() => false;
}

public static class Minimap
{
    public static bool IsOpen() => false;
}
