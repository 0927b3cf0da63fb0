/*
 * Each WeakSpot keeps a hidden object made of an orb sphere, a halo quad and a point light, built
 * through the manager. While unplaced, Tick waits until a retry time and then asks the manager for
 * a surface point. Once placed, Tick fades and pulses the visuals each call and sends the spot
 * elsewhere when its surface goes away or its lifetime runs out. CritBurst is a separate flash
 * that grows, fades and destroys itself within 0.4 seconds.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace OreWeakSpots
{
    // A target that SPAWNS ON THE ROCK ITSELF. It fades in, lives for its
    // lifetime, then it closes and reopens at another point on a surface.
    // If the surface it rides on goes away, it moves elsewhere.
    public class WeakSpot
    {
        /// <summary>
        /// Ramp lengths in seconds; they divide the age at the start and the time left at the end
        /// of the lifetime.
        /// </summary>
        private const float FadeIn = 0.5f;
        private const float FadeOut = 0.7f;

        private readonly WeakSpotManager _mgr;
        private readonly GameObject _root;
        private readonly Transform _orb;
        private readonly Transform _halo;
        private readonly Material _orbMat;
        private readonly Material _haloMat;
        private readonly Light _light;
        private readonly float _orbSize;
        private readonly float _haloSize;

        private Collider _surface;          // what the weak spot rides on
        private Vector3 _normal = Vector3.up;
        private float _bornAt;
        private float _lifetime;
        private bool _placed;
        /// <summary>
        /// Starts at 0, so the first Tick after construction tries placement at once.
        /// </summary>
        private float _retryAt;

        public Color Color { get; private set; }
        public Vector3 Position => _orb.position;
        public bool IsPlaced => _placed;

        /// <summary>
        /// _bornAt is set to the placement time, so a spot is hittable from the moment it is
        /// placed.
        /// </summary>
        public bool IsHittable => _placed && Time.time >= _bornAt;

        public WeakSpot(WeakSpotManager mgr)
        {
            _mgr = mgr;
            _root = new GameObject("OreWeakSpot");
            // Scale 2 gives an orb of 0.32 and a halo of 1.1.
            float scale = Plugin.SpotSize.Value;
            _orbSize = 0.16f * scale;
            _haloSize = 0.55f * scale;

            GameObject orbGo = mgr.MakeSphere("Orb", _root.transform, _orbSize);
            GameObject haloGo = mgr.MakeQuad("Halo", _root.transform, _haloSize);
            _orb = orbGo.transform;
            _halo = haloGo.transform;
            // Reading .material gives this renderer its own copy, so color changes stay on this
            // spot; Destroy frees these copies.
            _orbMat = orbGo.GetComponent<MeshRenderer>().material;
            _haloMat = haloGo.GetComponent<MeshRenderer>().material;

            _light = orbGo.AddComponent<Light>();
            _light.type = LightType.Point;
            _light.range = 1.3f;
            _light.shadows = LightShadows.None;

            _root.SetActive(false);
        }

        // Closes the window and schedules a new point some time from now.
        public void Relocate(float delay)
        {
            // Clearing _placed makes IsHittable false at once, and Tick keeps the object hidden
            // until _retryAt.
            _placed = false;
            _root.SetActive(false);
            _retryAt = Time.time + delay;
        }

        private void TryPlace()
        {
            Vector3 pos; Vector3 normal; Collider surface;
            if (!_mgr.FindSurfacePoint(this, out pos, out normal, out surface))
            {
                // Waits half a second after a failed search rather than searching on every Tick.
                _retryAt = Time.time + 0.5f;
                return;
            }

            _root.transform.position = pos;
            _root.transform.rotation = Quaternion.identity; // sphere looks the same on any side
            _normal = normal;
            _surface = surface;

            Color = _mgr.CurrentColor();
            // A lifetime setting of 4 gives between 3.4 and 4.6 seconds.
            _lifetime = Plugin.SpotLifetime.Value * Random.Range(0.85f, 1.15f); // slight variation
            _bornAt = Time.time;
            _placed = true;
            _root.SetActive(true);
        }

        public void Tick(Camera cam)
        {
            if (!_placed)
            {
                if (Time.time >= _retryAt) TryPlace();
                return;
            }

            // The surface we rode on was destroyed (or disarmed) -> go elsewhere.
            if (_surface == null || !_surface.enabled || !_surface.gameObject.activeInHierarchy)
            {
                // A destroyed collider compares equal to null through Unity's overloaded ==, so
                // this branch also covers removed objects.
                Relocate(0.2f);
                return;
            }

            float age = Time.time - _bornAt;
            if (age > _lifetime)
            {
                Relocate(0.4f); // closes and reopens elsewhere
                return;
            }

            // SmoothStep clamps its input to 0..1. With a 4 second lifetime at age 0.25, fadeIn is
            // 0.5 and fadeOut is still 1; fadeOut only drops in the last 0.7 seconds.
            float fadeIn = Mathf.SmoothStep(0f, 1f, age / FadeIn);
            float fadeOut = Mathf.SmoothStep(0f, 1f, (_lifetime - age) / FadeOut);
            float alpha = fadeIn * fadeOut;

            // Pulse swings between 0.6 and 1.0, so the orb factor stays between 0.98 and 1.0 and
            // the halo pulses much more.
            float pulse = 0.8f + 0.2f * Mathf.Sin(age * 6f);
            // Size grows from 30% to full as alpha rises, and shrinks again as the spot fades out.
            float size = Mathf.Lerp(0.3f, 1f, alpha); // appear / vanish gracefully
            float orbSize = _orbSize * size * (0.95f + 0.05f * pulse);

            // Sits ON the rock surface (offset along the normal), only part out.
            _orb.localPosition = _normal * (orbSize * 0.35f);
            _orb.localScale = Vector3.one * orbSize;
            _halo.localPosition = _orb.localPosition;
            _halo.localScale = Vector3.one * (_haloSize * size * pulse);

            Color c = Color;
            // Moves the orb color 45% toward white: red (1,0,0) becomes (1,0.45,0.45).
            _orbMat.color = new Color(
                Mathf.Lerp(c.r, 1f, 0.45f), Mathf.Lerp(c.g, 1f, 0.45f),
                Mathf.Lerp(c.b, 1f, 0.45f), alpha);
            _haloMat.color = new Color(c.r, c.g, c.b, 0.55f * alpha * pulse);
            _light.color = c;
            _light.intensity = 1.8f * alpha * pulse;

            // Turns the halo quad to the camera's rotation so it faces the view.
            if (cam != null) _halo.rotation = cam.transform.rotation;
        }

        public void Destroy()
        {
            // Material copies are not freed along with the GameObject, so they are destroyed
            // separately.
            Object.Destroy(_root);
            Object.Destroy(_orbMat);
            Object.Destroy(_haloMat);
        }
    }

    // Flash + pulse when the target is hit.
    public class CritBurst : MonoBehaviour
    {
        private const float Duration = 0.4f;
        private float _start;
        private Material _mat;
        private Light _light;
        private Color _color;
        private Transform _quad;

        public void Init(WeakSpotManager mgr, Color color)
        {
            _start = Time.time;
            _color = color;

            GameObject quadGo = mgr.MakeQuad("Flash", transform, 0.4f);
            _quad = quadGo.transform;
            _mat = quadGo.GetComponent<MeshRenderer>().material;

            _light = gameObject.AddComponent<Light>();
            _light.type = LightType.Point;
            _light.range = 3f;
            _light.color = color;
            _light.shadows = LightShadows.None;
        }

        private void Update()
        {
            // At 0.2 seconds, t is 0.5: the quad scale is 1.0, alpha is 0.5 and light intensity is
            // 2.5.
            float t = (Time.time - _start) / Duration;
            if (t >= 1f)
            {
                // The quad's material copy is freed before the object that holds it.
                Destroy(_mat);
                Destroy(gameObject);
                return;
            }

            float a = 1f - t;
            _quad.localScale = Vector3.one * Mathf.Lerp(0.4f, 1.6f, t);
            _mat.color = new Color(
                Mathf.Lerp(_color.r, 1f, 0.4f), Mathf.Lerp(_color.g, 1f, 0.4f),
                Mathf.Lerp(_color.b, 1f, 0.4f), a);
            _light.intensity = 5f * a;

            Camera cam = Camera.main;
            if (cam != null) transform.rotation = cam.transform.rotation;
        }
    }

    /// <summary>
    /// These enums set no explicit values, so their members number from 0 in declaration order.
    /// </summary>
    public enum CritNumberColorOption
    {
        Amarelo,      // yellow
        Vermelho,     // red
        Normal,       // same color as the damage number
    }

    public enum CritSoundOption
    {
        Automatico,   // automatic
        Arquivo,      // file
        Jogo,         // game
        Mod,          // the mod's own
        Nenhum,       // silent
    }

    public enum SpotColorOption
    {
        Azul,       // blue
        Dourado,    // gold
    }
}
