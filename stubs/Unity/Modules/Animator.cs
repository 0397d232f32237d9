// Stand-in for UnityEngine.Animator: keeps its parameters and the last played or triggered state per
// layer; the state's time advances each frame (and on Update), so waits on normalizedTime end. A
// trigger waits for the next update and a transition that takes it (the controller's, else any
// state to the state named like it); a disabled animator starts afresh, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		class Layer { public string State; public float Time; }

		public float speed = 1f;
		public Avatar avatar = new Avatar();
		/// <summary>Stand-in only: the controller's transitions on triggers, state → `Trigger&gt;State` in
		/// order (set by a scene's builder; unset, any state goes to the state named like a trigger).</summary>
		public Func<string, string[]> transitions;
		[SerializeField] RuntimeAnimatorController m_Controller;
		Animator m_Self;
		Dictionary<string, object> m_Params;
		Dictionary<int, Layer> m_Layers;
		List<string> m_Triggers;
		bool m_Off;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller != null ? m_Controller : m_Controller = new RuntimeAnimatorController(); }
			set { m_Controller = value; }
		}

		// Runtime state belongs to this instance only (a copied component starts afresh, as in Unity).
		void Init()
		{
			if (ReferenceEquals(m_Self, this)) return;
			m_Self = this;
			m_Params = new Dictionary<string, object>();
			m_Layers = new Dictionary<int, Layer>();
			m_Triggers = new List<string>();
			FrameHook.Add(this, () =>
			{
				if (isActiveAndEnabled) { m_Off = false; Update(Time.deltaTime); }
				else if (!m_Off) { m_Off = true; m_Layers.Clear(); m_Params.Clear(); m_Triggers.Clear(); }
			});
		}

		Layer GetLayer(int layer)
		{
			Init();
			Layer l;
			if (!m_Layers.TryGetValue(layer, out l))
			{
				var first = runtimeAnimatorController.animationClips.FirstOrDefault(c => c != null);
				m_Layers[layer] = l = new Layer { State = first != null ? first.name : "" };
			}
			return l;
		}

		AnimationClip Clip(string state)
		{
			return runtimeAnimatorController.animationClips.FirstOrDefault(c => c != null && c.name == state);
		}

		float Length(string state)
		{
			var c = Clip(state);
			return c != null && c.length > 0f ? c.length : 1f;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			var l = GetLayer(Math.Max(layer, 0));
			if (float.IsNegativeInfinity(normalizedTime) && l.State == stateName) return;
			l.State = stateName;
			l.Time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * Length(stateName);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			var c = runtimeAnimatorController.animationClips.FirstOrDefault(x => x != null && StringToHash(x.name) == stateNameHash);
			Play(c != null ? c.name : GetLayer(Math.Max(layer, 0)).State, layer, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
		}

		/// <summary>Set until a transition of layer 0 takes it at an update.</summary>
		public void SetTrigger(string name)
		{
			Init();
			m_Params[name] = true;
			if (!m_Triggers.Contains(name)) m_Triggers.Add(name);
		}

		/// <summary>
		/// One transition on a set trigger: the first of the current state's `transitions` whose trigger
		/// is set; with none given, the oldest trigger to the clip named like it ignoring case (else to
		/// the trigger's own name).
		/// </summary>
		void Transit()
		{
			if (m_Triggers.Count == 0) return;
			string trigger = null, next = null;
			var own = transitions;
			if (own == null)
			{
				trigger = m_Triggers[0];
				var c = runtimeAnimatorController.animationClips.FirstOrDefault(x => x != null && string.Equals(x.name, trigger, StringComparison.OrdinalIgnoreCase));
				next = c != null ? c.name : trigger;
			}
			else
				foreach (var t in own(GetLayer(0).State) ?? new string[0])
				{
					var p = t.Split('>');
					if (m_Triggers.Contains(p[0])) { trigger = p[0]; next = p[1]; break; }
				}
			if (trigger == null) return;
			m_Triggers.Remove(trigger);
			m_Params.Remove(trigger);
			Play(next, 0, 0f);
		}

		public void SetBool(string name, bool value) { Init(); m_Params[name] = value; }
		public void SetInteger(string name, int value) { Init(); m_Params[name] = value; }
		public void SetFloat(string name, float value) { Init(); m_Params[name] = value; }

		/// <summary>Takes a set trigger, then advances every layer's state time by deltaTime times speed.</summary>
		public void Update(float deltaTime)
		{
			Init();
			Transit();
			foreach (var l in m_Layers.Values) l.Time += deltaTime * speed;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var l = GetLayer(layerIndex);
			var c = Clip(l.State);
			float length = Length(l.State);
			return new AnimatorStateInfo(l.State, length, l.Time / length, c != null && c.isLooping, speed);
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			var l = GetLayer(layerIndex);
			var c = Clip(l.State);
			if (c == null) { c = new AnimationClip(); c.name = l.State; }
			return new[] { new AnimatorClipInfo(c) };
		}

		public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime = 1f)
		{
		}

		static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }
	}
}
