using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Hugin
{
	/// <summary>
	/// The boss health bar. Found by walking the EnemyHud list and taking
	/// the first boss whose health bar is visible; draws the boss's
	/// weaknesses and resistances below it.
	/// </summary>
	internal class BossBar : MonoBehaviour
	{
		private const float IconSize = 20f;

		/// <summary>
		/// The dictionary is read through a field reference because EnemyHud keeps it private; if
		/// the field is renamed, Huds is null and Locate reports no boss.
		/// </summary>
		private static readonly AccessTools.FieldRef<EnemyHud, System.Collections.IDictionary> Huds =
			AccessTools.FieldRefAccess<EnemyHud, System.Collections.IDictionary>(AccessTools.Field(typeof(EnemyHud), "m_huds"));

		private static int _frame = -1;
		private static bool _showing;
		private static Rect _bar;
		private static Character _boss;
		private static Character _groupsFor;
		private static List<Weakness.Group> _groups;

		/// <summary>The boss's health bar, in script units; one lookup per frame across all callers.</summary>
		internal static bool Find(out Rect bar, out Character boss) {
			// Bottom and OnGUI both call this each frame, so the walk over the HUD list runs at
			// most once per frame.
			if (_frame != Time.frameCount) {
				_frame   = Time.frameCount;
				_showing = Locate(out _bar, out _boss);
			}
			bar  = _bar;
			boss = _boss;
			return _showing;
		}

		/// <summary>Measures the first visible boss health bar.</summary>
		private static bool Locate(out Rect bar, out Character boss) {
			bar  = default(Rect);
			boss = null;

			EnemyHud hud = EnemyHud.instance;
			if (hud == null || Huds == null) {
				return false;
			}
			System.Collections.IDictionary huds = Huds(hud);
			if (huds == null) {
				return false;
			}

			foreach (System.Collections.DictionaryEntry e in huds) {
				Character c = e.Key as Character;
				if (c == null || !c.IsBoss()) {
					continue;
				}

				// Each value is an untyped HUD entry, so its m_gui object is read by name.
				GameObject go = Traverse.Create(e.Value).Field("m_gui").GetValue<GameObject>();
				RectTransform health = go != null && go.activeInHierarchy ? go.transform.Find("Health") as RectTransform : null;
				if (health == null) {
					continue;
				}

				bar  = ToGui(health);
				boss = c;
				// A bar measuring zero width counts as not shown, and no later boss is tried.
				return bar.width > 0f;
			}
			return false;
		}

		/// <summary>World corners of the bar into OnGUI's top-left units.</summary>
		private static Rect ToGui(RectTransform rt) {
			Vector3[] corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			Canvas canvas = rt.GetComponentInParent<Canvas>();
			// Overlay canvases map to the screen without a camera; other render modes need the
			// canvas camera.
			Camera cam    = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
			Vector2 bl    = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
			Vector2 tr    = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
			// Script units are a 1080-pixel-tall layout times the UI scale; at 2160 px high and
			// scale 1, one unit is 2 pixels.
			float   scale = Screen.height / 1080f * Plugin.UiScale.Value;
			// The y value is flipped because screen points start at the bottom and OnGUI starts at
			// the top.
			return new Rect(bl.x / scale, (Screen.height - tr.y) / scale, (tr.x - bl.x) / scale, (tr.y - bl.y) / scale);
		}

		/// <summary>Bottom of the boss bar and its weakness strip, in script units; 0 without a boss.</summary>
		internal static float Bottom() {
			Rect bar; Character boss;
			if (!Find(out bar, out boss)) {
				return 0f;
			}
			// The 26 reserves room for the weakness strip only when it is drawn, and 8 is a gap
			// below it.
			return bar.yMax + (Plugin.BossBar.Value && Plugin.ShowWeaknesses.Value ? 26f : 0f) + 8f;
		}

		private void OnGUI() {
			if (Event.current.type != EventType.Repaint || !Plugin.BossBar.Value || !Plugin.ShowWeaknesses.Value) {
				return;
			}

			Rect bar; Character boss;
			if (Panel.ScreenHidden() || !Find(out bar, out boss)) {
				return;
			}
			// Groups are rebuilt only when the boss changes, not on every repaint.
			if (boss != _groupsFor) {
				_groupsFor = boss;
				_groups    = Weakness.Groups(boss.m_damageModifiers);
			}

			GUISkin old = GUI.skin;
			GUI.skin    = Ui.Skin;
			Matrix4x4 matrix = Ui.BeginScaled(out _, out _);
			try {
				if (_groups.Count == 0) {
					Ui.Label(new Rect(bar.center.x - 150f, bar.yMax + 6f, 300f, IconSize), "<color=#b9ad98>No weaknesses or resistances</color>", Ui.SmallCenter);
					return;
				}
				Weakness.Draw(_groups, Mathf.Round(bar.center.x - Weakness.Width(_groups, IconSize) * 0.5f), bar.yMax + 6f, IconSize);
			} finally {
				GUI.matrix = matrix;
				GUI.skin   = old;
			}
		}
	}
}
