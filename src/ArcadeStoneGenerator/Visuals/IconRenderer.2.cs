/*
 * Turns a prefab into a small transparent sprite by rendering it in isolation. Render copies the
 * meshes of the prefab's enabled mesh renderers onto new objects placed on a spare layer, which
 * FreeLayer picks from layers 28 to 31. A temporary camera and light see only that layer; the
 * camera frames the clones' combined bounds, and its texture is read into a new Texture2D that
 * becomes the returned Sprite. The finally block destroys every temporary object and restores the
 * previously active render texture, so only the sprite and its texture remain.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace ArcadeStoneGenerator.Visuals
{
    /// <summary>
    /// Renders a 3D prefab into a transparent 128×128 Sprite (a "manual icon snapshot").
    /// The prefab's visual meshes are cloned into an isolated studio area (fresh GameObjects have
    /// no pieces, no ZNetView, no colliders, no WearNTear), lit, and captured with a transient camera.
    /// Returns null when no graphics device is available or rendering fails.
    /// </summary>
    internal static class IconRenderer
    {
        private const int Size = 128;
        private static readonly Vector3 StudioPosition = new Vector3(0f, 9500f, 0f);

        internal static Sprite Render(GameObject prefab)
        {
            // With no graphics device nothing can be drawn, so the method returns before it
            // creates any object.
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return null; // -batchmode
            int layer = FreeLayer();
            // The culling masks below depend on an unnamed layer, so without one the method gives
            // up.
            if (layer < 0) return null;

            GameObject studio = null, camGo = null, lightGo = null;
            RenderTexture rt = null;
            // ReadPixels needs RenderTexture.active to be changed, so the caller's value is kept
            // here and put back in finally.
            RenderTexture prevActive = RenderTexture.active;
            try
            {
                studio = new GameObject("ArcadeStoneGen_IconStudio");
                studio.transform.position = StudioPosition;

                // Build the clone from the prefab's own renderers, relative to the prefab root.
                Matrix4x4 worldToRoot = prefab.transform.worldToLocalMatrix;
                foreach (MeshRenderer mr in prefab.GetComponentsInChildren<MeshRenderer>(true))
                {
                    MeshFilter mf = mr.GetComponent<MeshFilter>();
                    if (mf == null || mf.sharedMesh == null || !mr.enabled) continue;
                    string n = mr.name.ToLowerInvariant();
                    if (n.Contains("watermask") || n.Contains("snow") || n.Contains("worn") || n.Contains("broken")) continue;

                    // Multiplying the root's worldToLocal by the renderer's localToWorld gives the
                    // renderer's pose relative to the prefab root, so the clone keeps its layout
                    // wherever the prefab itself is placed.
                    Matrix4x4 local = worldToRoot * mr.transform.localToWorldMatrix;
                    var cloneGo = new GameObject(mr.name);
                    cloneGo.layer = layer;
                    cloneGo.transform.SetParent(studio.transform, false);
                    cloneGo.transform.localPosition = local.GetColumn(3);
                    cloneGo.transform.localRotation = local.rotation;
                    cloneGo.transform.localScale = local.lossyScale;
                    cloneGo.AddComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
                    cloneGo.AddComponent<MeshRenderer>().sharedMaterials = mr.sharedMaterials;
                }

                Renderer[] allRenderers = studio.GetComponentsInChildren<Renderer>();
                // Returning here still runs finally, which destroys the empty studio.
                if (allRenderers.Length == 0) return null;
                Bounds b = allRenderers[0].bounds;
                foreach (Renderer r in allRenderers.Skip(1)) b.Encapsulate(r.bounds);

                // The texture has a 24-bit depth buffer and 4x multisampling.
                rt = new RenderTexture(Size, Size, 24, RenderTextureFormat.ARGB32) { antiAliasing = 4 };

                camGo = new GameObject("ArcadeStoneGen_IconCamera");
                Camera cam = camGo.AddComponent<Camera>();
                // The camera is disabled so it draws only on the explicit Render call below.
                cam.enabled = false;
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = new Color(0, 0, 0, 0);
                cam.cullingMask = 1 << layer;
                cam.fieldOfView = 30f;
                cam.targetTexture = rt;

                Vector3 viewDir = Quaternion.Euler(22f, 215f, 0f) * Vector3.forward;
                // The extents magnitude is the radius of a sphere around the box, and dividing by
                // sin(15°) fits it in the 30° view; for radius 1 the distance is 1 / 0.2588 ≈
                // 3.86.
                float distance = b.extents.magnitude / Mathf.Sin(Mathf.Deg2Rad * (cam.fieldOfView * 0.5f));
                cam.transform.position = b.center - viewDir * distance;
                cam.transform.rotation = Quaternion.LookRotation(viewDir);
                // The clip planes bracket the sphere with a margin of two radii; for radius 1 they
                // are 1.86 and 5.86.
                cam.nearClipPlane = Mathf.Max(0.05f, distance - b.extents.magnitude * 2f);
                cam.farClipPlane = distance + b.extents.magnitude * 2f;

                lightGo = new GameObject("ArcadeStoneGen_IconLight");
                Light sun = lightGo.AddComponent<Light>();
                sun.type = LightType.Directional;
                sun.intensity = 1.0f;
                sun.cullingMask = 1 << layer;
                sun.transform.rotation = Quaternion.Euler(35f, 160f, 0f);

                cam.Render();

                // ReadPixels copies from the active render texture into tex.
                RenderTexture.active = rt;
                var tex = new Texture2D(Size, Size, TextureFormat.ARGB32, false)
                {
                    name = prefab.name + "_icon"
                };
                tex.ReadPixels(new Rect(0, 0, Size, Size), 0, 0);
                tex.Apply();

                // The sprite's pivot is its centre, at 100 pixels per unit.
                return Sprite.Create(tex, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100f);
            }
            catch (Exception ex)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogWarning("Failed to render icon: " + ex.Message);
                return null;
            }
            finally
            {
                RenderTexture.active = prevActive;
                // Release frees the texture's GPU memory before the object is destroyed.
                if (rt != null) { rt.Release(); UnityEngine.Object.DestroyImmediate(rt); }
                if (studio != null) UnityEngine.Object.DestroyImmediate(studio);
                if (camGo != null) UnityEngine.Object.DestroyImmediate(camGo);
                if (lightGo != null) UnityEngine.Object.DestroyImmediate(lightGo);
            }
        }

        /// <summary>
        /// Returns the first of layers 28 to 31 whose name is empty, for example 29 if only 28 is
        /// named, and -1 if all four are named.
        /// </summary>
        private static int FreeLayer()
        {
            // First unnamed layer among the highest Unity layers (28–31).
            for (int i = 28; i < 32; i++)
                if (string.IsNullOrEmpty(LayerMask.LayerToName(i))) return i;
            return -1;
        }
    }
}
