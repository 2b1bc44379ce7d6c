/*
 * Reads hoe keys each frame, called from Plugin.Update. When no hoe is held or place mode is off,
 * it hides the grid, outline and road preview. While a hoe is held it syncs planting pieces, icons
 * and raise cost, then, unless a text field or menu is open, it handles brush radius changes and
 * undo. It shares two flags with the scroll-wheel postfix: WheelSizesBrush makes that patch report
 * zero wheel movement, and ReadingWheel, set only inside ReadWheel, lets this class's own read
 * through. Radius notices replace older radius notices in the message hud instead of piling up.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace SolraRo
{
    /// <summary>
    /// Keys read while a hoe is held: brush radius and undo.
    /// </summary>
    internal static class HoeInput
    {
        private static bool _readingWheel;
        /// <summary>
        /// Wheel movement summed across frames until it passes the scroll threshold.
        /// </summary>
        private static float _wheel;

        /// <summary>
        /// Marks this class's own radius notices so RadiusMessage can find and replace them.
        /// </summary>
        private const string RadiusPrefix = "Brush radius: ";

        /// <summary>
        /// True this frame while a hoe is in place mode and the radius scroll modifier is held.
        /// </summary>
        public static bool WheelSizesBrush { get; private set; }

        /// <summary>True between this mod's own read of the wheel and its reset.</summary>
        internal static bool ReadingWheel
        {
            get { return _readingWheel; }
        }

        public static void Update()
        {
            // Cleared every frame, so the wheel is hidden from the game only in frames where the
            // modifier is held.
            WheelSizesBrush = false;
            Player player = Player.m_localPlayer;
            bool holdingHoe = player != null && HoeContent.IsHoldingHoe(player);
            if (!holdingHoe || !player.InPlaceMode())
            {
                GridLines.Hide();
                BrushOutline.Hide();
                RoadBuilder.Cancel();
            }

            if (!holdingHoe)
            {
                return;
            }

            Planting.Sync(player);
            Rocks.EnsureIcons();
            HoeContent.UpdateRaiseCost();

            // Sync runs even while typing; only the key handling is skipped.
            if (IsTyping())
            {
                return;
            }

            bool plantingSelected = player.InPlaceMode()
                && player.m_buildPieces != null
                && Planting.IsPlantPiece(player.m_buildPieces.GetSelectedPiece());

            // With a plant piece selected the radius keys do nothing, and undo acts on plants.
            if (player.InPlaceMode() && !plantingSelected)
            {
                float step = HoeConfig.RadiusStep.Value;
                float change = 0f;

                if (Held(HoeConfig.RadiusScrollModifier.Value))
                {
                    WheelSizesBrush = true;
                    // With threshold 0.1, wheel reads of 0.05 and then 0.06 sum to 0.11, so the
                    // second frame gives one step and the sum starts again at zero.
                    float threshold = player.m_scrollAmountThreshold > 0f
                        ? player.m_scrollAmountThreshold : 0.1f;
                    _wheel += ReadWheel();
                    if (_wheel > threshold)
                    {
                        change += step;
                        _wheel = 0f;
                    }
                    else if (_wheel < -threshold)
                    {
                        change -= step;
                        _wheel = 0f;
                    }
                }
                else
                {
                    // A partial scroll is dropped when the modifier is released, so it does not
                    // count toward a later step.
                    _wheel = 0f;
                }

                if (Down(HoeConfig.RadiusUpKey.Value))
                {
                    change += step;
                }
                if (Down(HoeConfig.RadiusDownKey.Value))
                {
                    change -= step;
                }

                // Changes from the wheel and keys add up, so wheel up together with the down key
                // cancels out and nothing is shown.
                if (change != 0f)
                {
                    HoeConfig.SetRadius(HoeConfig.BrushRadius.Value + change);
                    HoeContent.UpdateRaiseCost();
                    // The message shows the stored radius read back after SetRadius, not the
                    // requested sum.
                    float radius = HoeConfig.BrushRadius.Value;
                    Piece selected = player.m_buildPieces != null
                        ? player.m_buildPieces.GetSelectedPiece() : null;
                    string message = string.Format("{0}{1:0.0} m", RadiusPrefix, radius);
                    // With radius 4 and a brush Reach of 1.5 above its Core, the notice adds
                    // "smoothed edge to 6.0 m".
                    if (HoeContent.TryGetTool(selected, out HoeContent.ToolInfo selectedTool)
                        && selectedTool.Kind == HoeContent.Kind.Brush
                        && selectedTool.Reach > selectedTool.Core + 0.01f)
                    {
                        message += string.Format(" (smoothed edge to {0:0.0} m)",
                            radius * selectedTool.Reach);
                    }
                    if (HoeContent.IsRaise(selected))
                    {
                        message += string.Format(", {0} Stone", HoeConfig.RaiseCost(radius));
                    }
                    RadiusMessage(message);
                }
            }

            // The road plan takes undo first; only when StepBack returns false does undo go to
            // plants or terrain.
            if (Down(HoeConfig.UndoKey.Value) && !RoadBuilder.StepBack())
            {
                Message(plantingSelected ? PlantUndo.Undo() : UndoHistory.Undo());
            }
        }

        /// <summary>
        /// Returns false for an unbound key. Before ZInput exists it falls back to the shortcut's
        /// own check; after that the main key and every modifier must be held.
        /// </summary>
        private static bool Held(KeyboardShortcut shortcut)
        {
            if (shortcut.MainKey == KeyCode.None)
            {
                return false;
            }
            if (ZInput.instance == null)
            {
                return shortcut.IsPressed();
            }
            if (!ZInput.GetKey(shortcut.MainKey, false))
            {
                return false;
            }
            foreach (KeyCode modifier in shortcut.Modifiers)
            {
                if (!ZInput.GetKey(modifier, false))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Like Held, but the main key must go down this frame while the modifiers are held.
        /// </summary>
        private static bool Down(KeyboardShortcut shortcut)
        {
            if (shortcut.MainKey == KeyCode.None)
            {
                return false;
            }
            if (ZInput.instance == null)
            {
                return shortcut.IsDown();
            }
            if (!ZInput.GetKeyDown(shortcut.MainKey, false))
            {
                return false;
            }
            foreach (KeyCode modifier in shortcut.Modifiers)
            {
                if (!ZInput.GetKey(modifier, false))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>ZInput directly, past the patch that hides it.</summary>
        private static float ReadWheel()
        {
            // The finally clears the flag even if the read throws, so the wheel is not left
            // visible to the game.
            _readingWheel = true;
            try
            {
                return ZInput.GetMouseScrollWheel();
            }
            finally
            {
                _readingWheel = false;
            }
        }

        public static void Message(string text)
        {
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, text, 0, null, false);
        }

        /// <summary>A radius notice that replaces anything of its own still showing.</summary>
        private static void RadiusMessage(string text)
        {
            MessageHud hud = MessageHud.instance;
            if (hud == null || hud.m_msgQeue == null)
            {
                Message(text);
                return;
            }

            // Rebuilds the queue, putting back every entry except radius notices in its old order;
            // null entries are kept.
            MessageHud.MsgData[] queued = hud.m_msgQeue.ToArray();
            hud.m_msgQeue.Clear();
            foreach (MessageHud.MsgData msg in queued)
            {
                if (msg == null || msg.m_text == null || !msg.m_text.StartsWith(RadiusPrefix))
                {
                    hud.m_msgQeue.Enqueue(msg);
                }
            }

            MessageHud.MsgData current = hud.currentMsg;
            // When nothing else is waiting and the shown message is a radius notice with the hud's
            // queue timer under 3, its text is rewritten in place instead of queueing another.
            if (hud.m_msgQeue.Count == 0 && current != null && current.m_text != null
                && current.m_text.StartsWith(RadiusPrefix)
                && hud.m_msgQueueTimer < 3f && hud.m_messageText)
            {
                current.m_text = text;
                hud.m_messageText.text = text;
                return;
            }

            Message(text);
        }

        /// <summary>True while the chat, console, a text input, a menu, the inventory or the map is open.</summary>
        private static bool IsTyping()
        {
            if (Chat.instance && Chat.instance.HasFocus())
            {
                return true;
            }
            return Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible()
                || InventoryGui.IsVisible() || Minimap.IsOpen();
        }
    }
}
