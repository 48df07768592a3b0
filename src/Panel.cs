using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace Hugin;

/// <summary>
/// The overlay itself: a panel at the anchor, a raven above it, and every line in between.
/// <see cref="Looking.Describe"/> has already turned what's under the crosshair into an
/// <see cref="Info"/>, so this is just the drawing and the fading.
/// </summary>
internal class Panel : MonoBehaviour {
  private const float Pad = 10f;
  private const float IconSize = 40f;
  private const float MinW = 220f, MaxW = 480f;
  private const float TitleH = 24f, LineH = 19f, BarH = 14f, DropSize = 24f;
  private const float Edge = 24f;
  /// <summary>
  /// Looking.Find and Describe run at this rate, not every frame; drawing and fading still happen
  /// every frame in OnGUI.
  /// </summary>
  private const float Interval = 0.1f;   // ~10 Hz

  // How long the panel stays after what it describes is no longer looked at.
  private const float Linger = 0.3f;
  // The source line's colour.
  internal const string SourceColor = "#8ab4f8";
  /// <summary>
  /// Rates are per second of unscaled time: alpha moves 7 per second, so 0 to 1 takes 1/7 ≈ 0.14 s.
  /// </summary>
  private const float FadeSpeed = 7f;    // ~0.15 s in and out
  private const float SizeSpeed = 14f;   // the panel's own box, not its contents: see below
  private const float ContentFade = 9f;  // ~0.1 s under it: see Draw
  private const float BarSpeed = 6f;
  private const float Slide = 10f;       // how far the panel moves as it fades

  private static readonly List<string> NoLines = new();

  private Info _info;
  private float _nextUpdate, _lostAt;
  private float _alpha;
  private float _w, _h;
  private float _contentAlpha;   // the words' share of _alpha: see Draw
  /// <summary>
  /// -1 means no bar; OnGUI jumps straight to the new value whenever either side is negative,
  /// instead of lerping.
  /// </summary>
  private float _bar = -1f;
  private int _shownId;
  private GUIStyle _source, _title;

  private void Update() {
    if (Time.unscaledTime < _nextUpdate) return;
    _nextUpdate = Time.unscaledTime + Interval;
    var info = Hidden() ? null : Looking.Describe(Looking.Find(out var point), point);
    if (info != null) {
      _info = info;
      _lostAt = -1f;
    } else if (_info != null && _lostAt < 0f) {
      _lostAt = Time.unscaledTime;
    }
  }

  private static bool Hidden() =>
    ScreenHidden() || (Plugin.HideWhileBuilding.Value && Player.m_localPlayer.InPlaceMode());

  // No panel without a living player, with the HUD hidden, or while a menu, the map, a text
  // box, the console or the free-fly camera has the screen.
  internal static bool ScreenHidden() {
    var player = Player.m_localPlayer;
    if (!Plugin.ShowPanel.Value || player == null || player.IsDead() || Hud.IsUserHidden()) return true;
    if (InventoryGui.IsVisible() || Minimap.IsOpen() || Menu.IsVisible() || StoreGui.IsVisible() || TextInput.IsVisible()) return true;
    if (Console.IsVisible() || GameCamera.InFreeFly()) return true;
    return false;
  }

  private void OnGUI() {
    // Only Repaint draws, so the easing steps once per frame; OnGUI fires several times per frame
    // for other event types.
    if (Event.current.type != EventType.Repaint || _info == null) return;
    // unscaledDeltaTime rather than deltaTime, so the panel still fades while the game is paused.
    float dt = Time.unscaledDeltaTime;
    bool shown = _lostAt < 0f || Time.unscaledTime - _lostAt < Linger;
    _alpha = Mathf.MoveTowards(_alpha, shown ? 1f : 0f, dt * FadeSpeed);
    // Once fully faded, the size is reset so the next panel opens at its target size instead of
    // growing from the old one.
    if (_alpha <= 0f) { _info = null; _w = _h = 0f; return; }
    // New content: fade the words in, and cut the bar to where the new thing is rather than
    // sweeping it across from the old one.
    if (_info.Id != _shownId) {
      _shownId = _info.Id;
      // Once for each new Id, however many updates describe the same thing.
      Raven.Curious();
      _contentAlpha = 0f;
      _bar = _info.Bar;
    }
    _contentAlpha = Mathf.MoveTowards(_contentAlpha, 1f, dt * ContentFade);
    // Frame-rate independent easing: at 60 fps, 1 − e^(−6/60) ≈ 0.095 of the remaining gap is
    // closed per frame.
    _bar = _info.Bar < 0f || _bar < 0f ? _info.Bar : Mathf.Lerp(_bar, _info.Bar, 1f - Mathf.Exp(-6f * dt));

    var previousSkin = GUI.skin;
    var previousColor = GUI.color;
    GUI.skin = Ui.Skin;
    var previousMatrix = Ui.BeginScaled(out float screenW, out _);
    try {
      GUI.color = new Color(1f, 1f, 1f, _alpha);
      Draw(screenW);
    } finally {
      GUI.matrix = previousMatrix;
      GUI.skin = previousSkin;
      GUI.color = previousColor;
    }
  }

  private void Draw(float screenW) {
    var info = _info;
    bool compact = Plugin.Compact.Value;
    // More is held rather than toggled, and never in compact mode.
    var moreKey = Plugin.MoreKey.Value;
    bool expanded = !compact && moreKey.MainKey != KeyCode.None && moreKey.IsPressed();
    bool expandable = !compact && (info.More.Count > 0 || info.Drops.Count > 0);
    var source = SourceLine(info);
    // The raw prefab name, when it's asked for or in the expanded view.
    string prefab = !compact && (Plugin.ShowPrefab.Value || expanded) ? $"<color=#b9ad98>{info.Prefab}</color>" : null;
    var lines = compact ? NoLines : info.Lines;
    var more = expanded ? info.More : NoLines;
    bool drops = expanded && info.Drops.Count > 0;
    bool stat = info.Bar >= 0f && !compact;   // compact has no bar
    var weaknesses = !compact && info.Weaknesses != null && info.Weaknesses.Count > 0
      && (expanded || Plugin.WeaknessIconsAlways.Value) ? info.Weaknesses : null;
    string hint = expandable && !expanded && Plugin.ShowHint.Value ? Ui.KeyName(Plugin.MoreKey.Value) : null;
    float keyWidth = hint != null ? Ui.KeycapWidth(hint) + 8f : 0f;
    bool raven = Plugin.ShowRaven.Value && Raven.Available;

    // The raven's box, centred above the panel, with the beak at 0.64 of its height.
    float raven_w = compact ? 72f : 96f;
    // For the 96-wide raven: 60 high with the beak at 38.4, so the panel top sits 38.4 below the
    // raven's top.
    float raven_h = raven_w * 0.625f, beak = raven_h * 0.64f;
    // Room at the panel's top for the raven's wing tips, which reach above the beak.
    float headroom = raven ? Mathf.Max(0f, raven_h * 0.32f - Pad + 4f) : 0f;
    float icon = compact ? 28f : IconSize;
    float textX = info.Icon != null ? Pad + icon + 12f : 12f;
    float titleWidth = Ui.LineWidth(info.Title, TitleStyle) + 4f;
    foreach (string line in lines) titleWidth = Mathf.Max(titleWidth, Ui.LineWidth(line, Ui.Small));
    foreach (string line in more) titleWidth = Mathf.Max(titleWidth, Ui.LineWidth(line, Ui.Small));
    if (source != null || hint != null) titleWidth = Mathf.Max(titleWidth, (source != null ? Ui.LineWidth(source, SourceStyle) : 0f) + keyWidth);
    if (prefab != null) titleWidth = Mathf.Max(titleWidth, Ui.LineWidth(prefab, Ui.Small));
    if (stat) titleWidth = Mathf.Max(titleWidth, 170f);   // room for the text over the bar
    // Weakness icons wrap into rows no wider than the rest of the panel, or 200 at least.
    var weaknessRows = weaknesses != null ? Weakness.Rows(weaknesses, 16f, Mathf.Max(titleWidth, 200f)) : null;
    if (weaknessRows != null)
      foreach (var row in weaknessRows) titleWidth = Mathf.Max(titleWidth, Weakness.Width(row, 16f));
    if (drops) titleWidth = Mathf.Max(titleWidth, Mathf.Min(info.Drops.Count, 8) * (DropSize + 4f));
    // Width is rounded up to a multiple of 16 so small text changes don't make the panel ease back
    // and forth: a 301 total becomes 304, then clamped to 220–480 (140 minimum in compact).
    var targetW = Mathf.Clamp(Mathf.Ceil((textX + titleWidth + Pad + 4f) / 16f) * 16f, compact ? 140f : MinW, MaxW);
    // Each term matches the y steps in the drawing below; change one without the other and the
    // rows overrun the panel or leave a gap.
    float targetH = headroom + Pad + 24f + (stat ? 20f : 0f)
      + (weaknessRows != null ? weaknessRows.Count * 19 + 2f : 0f)
      + lines.Count * LineH
      + (more.Count > 0 ? 4f + more.Count * 19 : 0f)
      + (drops ? DropSize + 6f : 0f)
      + (prefab != null ? LineH : 0f)
      + (source != null || hint != null ? 21f : 0f) + Pad;
    // Never shorter than the icon and its padding.
    targetH = Mathf.Max(targetH, info.Icon != null ? headroom + icon + Pad * 2 : 0f);
    float rate = 1f - Mathf.Exp(-SizeSpeed * Time.unscaledDeltaTime);
    // A zero size snaps straight to the target, so the panel opens at full size instead of growing
    // out of nothing.
    _w = _w <= 0f ? targetW : Mathf.Lerp(_w, targetW, rate);
    _h = _h <= 0f ? targetH : Mathf.Lerp(_h, targetH, rate);
    // Within half a unit the size snaps to target, so the lerp ends exactly instead of approaching
    // it forever.
    if (Mathf.Abs(_w - targetW) < 0.5f) _w = targetW;
    if (Mathf.Abs(_h - targetH) < 0.5f) _h = targetH;

    // Left plus the offset, centre plus it, right minus the edge; clamped onto the screen after.
    var anchor = Plugin.Position.Value;
    float above = raven ? beak : 0f;
    float px = anchor switch {
      Anchor.Right => screenW - Edge - _w,
      Anchor.Left => Edge,
      _ => (screenW - _w) * 0.5f,
    };
    // The offset is added after the anchor is chosen, and the clamp keeps the whole panel on
    // screen.
    px = Mathf.Clamp(px + Plugin.OffsetX.Value, 0f, Mathf.Max(0f, screenW - _w));
    float py = Plugin.OffsetY.Value + above;
    // Below a boss bar, but only when the two would overlap.
    if (BossBar.Find(out var bar, out _) && px < bar.xMax + Pad * 0.8f && px + _w > bar.x - Pad * 0.8f)
      py = Mathf.Max(py, BossBar.Bottom() + above);
    // The panel eases into place as it fades in, and back as it fades out.
    py -= (1f - Mathf.SmoothStep(0f, 1f, _alpha)) * Slide;
    // Only x is rounded; y keeps its fraction so the slide stays smooth.
    var rect = new Rect(Mathf.Round(px), py, _w, _h);
    Ui.Panel(rect);
    GUI.BeginGroup(rect);
    var bodyColor = GUI.color;
    // The words fade by both alphas multiplied, so a new target's text fades in while the panel
    // itself stays opaque.
    GUI.color = new Color(bodyColor.r, bodyColor.g, bodyColor.b, bodyColor.a * _contentAlpha);
    // The contents are laid out at their final size, kept at the anchor's own edge while the
    // panel around them eases.
    float leftX = anchor switch {
      Anchor.Right => _w - targetW,
      Anchor.Left => 0f,
      _ => (_w - targetW) * 0.5f,
    };
    var rows = new Rect(leftX, headroom, targetW, targetH - headroom);
    if (info.Icon != null) {
      var slot = new Rect(rows.x + Pad, rows.y + Pad, icon + 4f, icon + 4f);
      // Full size: the icon is centred when the rows are shorter than it plus the padding,
      // otherwise held at Pad from the top.
      if (!compact) slot.y = rows.y + Mathf.Min(Pad, (rows.height - slot.height) * 0.5f);
      Ui.Slot(slot);
      Ui.Icon(new Rect(slot.x + 3f, slot.y + 3f, slot.width - 6f, slot.height - 6f), info.Icon);
    }
    float x = rows.x + textX, w = rows.xMax - Pad - x, y = rows.y + Pad - 2f;
    Ui.Label(new Rect(x, y, w, 24), $"<b>{info.Title}</b>", Ui.Text);
    y += 24f;
    if (stat) {
      var track = new Rect(x, y + 2f, w, 14f);
      Ui.Bar(track, _bar, info.BarColor);
      if (!string.IsNullOrEmpty(info.BarText))
        Ui.Label(new Rect(track.x, track.y - 3f, track.width, track.height + 6f), info.BarText, Ui.SmallCenter);
      y += 20f;
    }
    if (weaknessRows != null) {
      foreach (var row in weaknessRows) {
        Weakness.Draw(row, x, y + 1f, 16f);
        y += 19f;
      }
      y += 2f;
    }
    foreach (string line in lines) {
      Ui.Label(new Rect(x, y, w, LineH), line, Ui.Small);
      y += LineH;
    }
    if (more.Count > 0) {
      Ui.Divider(x, y + 1f, w);
      y += 4f;
      foreach (string line in more) {
        Ui.Label(new Rect(x, y, w, LineH), line, Ui.Small);
        y += LineH;
      }
    }
    if (drops) {
      float dx = x;
      // At most eight drops are shown, the same cap used in the width above.
      for (int i = 0; i < info.Drops.Count && i < 8; i++) {
        Ui.Slot(new Rect(dx, y + 2f, DropSize, DropSize));
        Ui.Icon(new Rect(dx + 3f, y + 5f, DropSize - 6f, DropSize - 6f), info.Drops[i]);
        dx += DropSize + 4f;
      }
      y += DropSize + 6f;
    }
    if (prefab != null) {
      Ui.Label(new Rect(x, y, w, LineH), prefab, Ui.Small);
      y += LineH;
    }
    if (source != null) Ui.Label(new Rect(x, y + 2f, w - keyWidth, LineH), source, SourceStyle);
    if (hint != null) Ui.Keycap(new Rect(rows.xMax - Pad - keyWidth + 8f, y + 2f, keyWidth, 18f), hint);
    GUI.color = bodyColor;
    GUI.EndGroup();

    // Drawn after EndGroup, in screen space, so the raven can rise above the panel without being
    // clipped by it.
    if (raven) Raven.Draw(new Rect(Mathf.Round(rect.center.x - raven_w * 0.5f), rect.y - beak, raven_w, raven_h));
  }

  // "Valheim" only when vanilla sources are to be shown; otherwise the mod's name as it stands.
  private static string SourceLine(Info info) {
    if (string.IsNullOrEmpty(info.Source)) return null;
    // These literals must match ModSource.Vanilla and ModSource.UnknownMod, or those answers show
    // as raw text.
    if (info.Source == "Valheim") return Plugin.ShowVanilla.Value ? $"<color={SourceColor}>Valheim</color>" : null;
    if (info.Source == "a mod") return $"<color={SourceColor}>Added by a mod</color>";
    return $"<color={SourceColor}>{info.Source}</color>";
  }

  private GUIStyle SourceStyle => _source ??= new GUIStyle(Ui.Small) { fontStyle = FontStyle.Italic };

  private GUIStyle TitleStyle => _title ??= new GUIStyle(Ui.Text) { fontStyle = FontStyle.Bold };
}
