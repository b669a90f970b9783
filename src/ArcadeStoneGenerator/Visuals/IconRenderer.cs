/*
 * Produces a 128-pixel sprite icon for a prefab by rendering copies of its meshes off-screen.
 * Render copies the visible mesh renderers into a studio object, frames a camera on their combined
 * bounds and lights them with a directional light limited to the same spare layer. It then reads
 * the render texture into a Texture2D and wraps that as a sprite. The finally block destroys the
 * temporary objects and the render texture and restores the previously active render texture,
 * whether rendering succeeds, returns null or throws.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace ArcadeStoneGenerator.Visuals
{
    // Copies a prefab's mesh renderers into a temporary studio far above the world,
    // renders them to a RenderTexture on a free layer and snapshots the result as a sprite.
    internal static class IconRenderer
    {
        private const int Size = 128;
        private static readonly Vector3 StudioPosition = new Vector3(0f, 9500f, 0f);

        internal static Sprite Render(GameObject prefab)
        {
            // With no graphics device, as in a headless run, nothing can be rendered, so no icon
            // is produced.
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return null;

            int layer = FreeLayer();
            // If all four candidate layers are named, there is no layer to isolate the camera and
            // light, and the caller gets null.
            if (layer < 0) return null;

            GameObject studio  = null, camGo = null, lightGo = null;
            RenderTexture rt   = null;
            // Saved so that finally can restore the render target that was active before
            // ReadPixels needed rt to be active.
            RenderTexture prev = RenderTexture.active;
            try
            {
                studio = new GameObject("ArcadeStoneGen_IconStudio");
                studio.transform.position = StudioPosition;

                // Multiplying the root's world-to-local matrix by each renderer's local-to-world
                // matrix gives the renderer's pose relative to the prefab root, so the icon does
                // not depend on where the prefab sits in the world.
                Matrix4x4 toLocal = prefab.transform.worldToLocalMatrix;
                foreach (MeshRenderer mr in prefab.GetComponentsInChildren<MeshRenderer>(true))
                {
                    MeshFilter mf = mr.GetComponent<MeshFilter>();
                    if (mf == null || mf.sharedMesh == null || !mr.enabled) continue;
                    string n = mr.name.ToLowerInvariant();
                    if (n.Contains("watermask") || n.Contains("snow") ||
                        n.Contains("worn") || n.Contains("broken")) continue;

                    // Place the copy relative to the studio using its transform relative to the prefab root.
                    Matrix4x4 from = toLocal * mr.transform.localToWorldMatrix;
                    var clone = new GameObject(mr.name);
                    clone.layer = layer;
                    clone.transform.SetParent(studio.transform, false);
                    clone.transform.localPosition = from.GetColumn(3);
                    clone.transform.localRotation = from.rotation;
                    clone.transform.localScale    = from.lossyScale;
                    clone.AddComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
                    clone.AddComponent<MeshRenderer>().sharedMaterials = mr.sharedMaterials;
                }

                Renderer[] renderers = studio.GetComponentsInChildren<Renderer>();
                // If every renderer was filtered out, there is nothing to frame; finally still
                // destroys the empty studio.
                if (renderers.Length == 0) return null;
                Bounds b = renderers[0].bounds;
                foreach (Renderer r in renderers.Skip(1)) b.Encapsulate(r.bounds);

                rt = new RenderTexture(Size, Size, 24, RenderTextureFormat.ARGB32)
                    { antiAliasing = 4 };

                camGo = new GameObject("ArcadeStoneGen_IconCamera");
                var cam = camGo.AddComponent<Camera>();
                // Disabled so it draws only on the explicit Render call below; the clear colour
                // with zero alpha gives the icon a transparent background.
                cam.enabled          = false;
                cam.clearFlags       = CameraClearFlags.SolidColor;
                cam.backgroundColor  = new Color(0f, 0f, 0f, 0f);
                cam.cullingMask      = 1 << layer;
                cam.fieldOfView      = 30f;
                cam.targetTexture    = rt;
                Vector3 view = Quaternion.Euler(22f, 215f, 0f) * Vector3.forward;
                // Distance at which a sphere of radius extents.magnitude fits the 30-degree view.
                // For a radius of 1, sin 15 degrees is about 0.259, so dist is about 3.86, with
                // the near plane at about 1.86 and the far plane at about 5.86.
                float dist   = b.extents.magnitude / Mathf.Sin(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                cam.transform.position = b.center - view * dist;
                cam.transform.rotation = Quaternion.LookRotation(view);
                cam.nearClipPlane = Mathf.Max(0.05f, dist - b.extents.magnitude * 2f);
                cam.farClipPlane  = dist + b.extents.magnitude * 2f;

                lightGo = new GameObject("ArcadeStoneGen_IconLight");
                var light = lightGo.AddComponent<Light>();
                light.type        = LightType.Directional;
                light.intensity   = 1.0f;
                light.cullingMask = 1 << layer;
                light.transform.rotation = Quaternion.Euler(35f, 160f, 0f);

                cam.Render();
                // ReadPixels copies from the active render texture, so rt must be active here;
                // Apply uploads the read pixels so the sprite shows them.
                RenderTexture.active = rt;
                var tex = new Texture2D(Size, Size, TextureFormat.ARGB32, false)
                    { name = prefab.name + "_icon" };
                tex.ReadPixels(new Rect(0, 0, Size, Size), 0, 0);
                tex.Apply();
                return Sprite.Create(tex, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100f);
            }
            catch (Exception e)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogWarning("Failed to render icon: " + e.Message);
                return null;
            }
            finally
            {
                RenderTexture.active = prev;
                if (rt != null)
                {
                    rt.Release();
                    // DestroyImmediate removes the studio, camera and light at once, so none of
                    // them stays in the scene to be seen by another camera.
                    UnityEngine.Object.DestroyImmediate(rt);
                }
                if (studio   != null) UnityEngine.Object.DestroyImmediate(studio);
                if (camGo    != null) UnityEngine.Object.DestroyImmediate(camGo);
                if (lightGo  != null) UnityEngine.Object.DestroyImmediate(lightGo);
            }
        }

        private static int FreeLayer()
        {
            // First unnamed layer among 28-31.
            for (int l = 28; l < 32; l++)
                if (string.IsNullOrEmpty(LayerMask.LayerToName(l))) return l;
            return -1;
        }
    }
}
