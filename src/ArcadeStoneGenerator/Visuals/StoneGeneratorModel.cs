/*
 * Assembles a stone structure under a root object from clones of vanilla prefabs looked up in a
 * ZNetScene. Build first removes renderers and colliders found on the root itself, then resolves
 * each part through a chain of fallback names. It places every clone through CreateVisualPart,
 * which strips snow and wear visuals, scripts and colliders and repairs broken material slots.
 * Build then adds two point lights and four box colliders to the root and gives the container to
 * the root's WearNTear as m_new. Objects that an earlier call left below the root are not removed.
 */
using UnityEngine;

namespace ArcadeStoneGenerator.Visuals
{
    /// <summary>
    /// Builds the visual representation of the Arcane Stone Generator (Token Miner style) using vanilla Valheim game assets:
    /// a stone-floor base, a ring of 8 stone wall segments, and a rock pile core with a floating mystic lodestone.
    /// </summary>
    public static class StoneGeneratorModel
    {
        /// <summary>
        /// Does nothing when root is null; scene may be null, in which case every GetPrefab lookup
        /// gives null.
        /// </summary>
        public static void Build(GameObject root, ZNetScene scene)
        {
            if (root == null) return;

            // Clear any existing renderers/colliders on the root
            foreach (Renderer r in root.GetComponents<Renderer>())
            {
                UnityEngine.Object.DestroyImmediate(r);
            }
            foreach (Collider c in root.GetComponents<Collider>())
            {
                UnityEngine.Object.DestroyImmediate(c);
            }

            // Re-apply layer to root
            int pieceLayer = LayerMask.NameToLayer("piece");
            // NameToLayer returns -1 when no layer is named "piece", and the root then keeps its
            // current layer.
            if (pieceLayer >= 0)
            {
                root.layer = pieceLayer;
            }

            // Gather required vanilla game assets from ZNetScene cache
            GameObject floorPrefab = scene?.GetPrefab("piece_stonefloor2x2")
                ?? (scene?.GetPrefab("stone_floor_2x2")
                ?? scene?.GetPrefab("piece_stonefloor")
                ?? scene?.GetPrefab("piece_stonewall1x1"));

            // The wall chain ends at floorPrefab, so the ring uses the floor mesh when no wall
            // prefab is found.
            GameObject wallPrefab = scene?.GetPrefab("piece_stonewall1x1")
                ?? (scene?.GetPrefab("stone_wall_1x1")
                ?? scene?.GetPrefab("piece_stonepillar")
                ?? floorPrefab);

            // The pillar chain falls back to the wall, which itself may be the floor, so the
            // pillars appear whenever any of those prefabs exists.
            GameObject pillarPrefab = scene?.GetPrefab("piece_stonepillar")
                ?? scene?.GetPrefab("stone_pillar")
                ?? wallPrefab;

            // Arch and pile have no cross-fallback here; their absence is handled by the else
            // branches further down.
            GameObject archPrefab = scene?.GetPrefab("piece_stonearch")
                ?? scene?.GetPrefab("stone_arch");

            GameObject pilePrefab = scene?.GetPrefab("piece_stonepile")
                ?? scene?.GetPrefab("stone_pile");

            // Assemble instantiated clones as visual children
            GameObject container = new GameObject("ArcadeStoneGen_VisualContainer");
            // Passing false keeps the container's local frame equal to the root's, so all part
            // offsets are measured from the root.
            container.transform.SetParent(root.transform, false);
            container.transform.localPosition = Vector3.zero;
            container.transform.localRotation = Quaternion.identity;

            // Base floor slab
            if (floorPrefab != null)
            {
                CreateVisualPart(container, floorPrefab, new Vector3(0f, 0.04f, 0f), Quaternion.identity, new Vector3(0.85f, 0.16f, 0.85f));
            }

            // Circular ring of 8 stone wall segments around the edge
            if (wallPrefab != null)
            {
                float radius = 0.74f;
                for (int i = 0; i < 8; i++)
                {
                    float angleDeg = i * 45f;
                    float angleRad = angleDeg * Mathf.Deg2Rad;
                    // Sine drives x and cosine drives z, so segment 0 sits at +z; for i = 2 the
                    // angle is 90° and the position is (0.74, 0.34, 0).
                    Vector3 pos = new Vector3(Mathf.Sin(angleRad) * radius, 0.34f, Mathf.Cos(angleRad) * radius);
                    // Each segment is turned by the same yaw as its position around the ring.
                    Quaternion rot = Quaternion.Euler(0f, angleDeg, 0f);
                    Vector3 scale = new Vector3(0.64f, 0.65f, 0.32f);
                    CreateVisualPart(container, wallPrefab, pos, rot, scale);
                }
            }

            // Core: stone pile, with a ground-mounted rock cluster as fallback
            if (pilePrefab != null)
            {
                CreateVisualPart(container, pilePrefab, new Vector3(0f, 0.12f, 0f), Quaternion.Euler(0f, 25f, 0f), new Vector3(0.72f, 0.6f, 0.72f));
            }
            else
            {
                // With no pile prefab, three rock clones at slightly different heights and angles
                // make up the core.
                GameObject rockPrefab = StoneGeneratorPrefabs.ResolveStoneRockItem(scene)
                    ?? StoneGeneratorPrefabs.ResolvePlaceableHardRock(scene);
                if (rockPrefab != null)
                {
                    // Directly mounted on floor with zero hover and zero spinning
                    CreateVisualPart(container, rockPrefab, new Vector3(0f, 0.22f, 0f), Quaternion.identity, new Vector3(0.7f, 0.5f, 0.7f));
                    CreateVisualPart(container, rockPrefab, new Vector3(-0.25f, 0.25f, 0.2f), Quaternion.Euler(15f, 40f, 0f), new Vector3(0.5f, 0.5f, 0.5f));
                    CreateVisualPart(container, rockPrefab, new Vector3(0.25f, 0.25f, -0.2f), Quaternion.Euler(-10f, 80f, 0f), new Vector3(0.55f, 0.55f, 0.55f));
                }
            }

            // Two tall standing stone pillars flanking the front opening
            if (pillarPrefab != null)
            {
                CreateVisualPart(container, pillarPrefab, new Vector3(-0.72f, 0.85f, 0f), Quaternion.identity, new Vector3(0.38f, 0.85f, 0.38f));
                CreateVisualPart(container, pillarPrefab, new Vector3(0.72f, 0.85f, 0f), Quaternion.identity, new Vector3(0.38f, 0.85f, 0.38f));
            }

            // Top connecting doorway archway or horizontal pillar
            if (archPrefab != null)
            {
                CreateVisualPart(container, archPrefab, new Vector3(0f, 1.55f, 0f), Quaternion.identity, new Vector3(0.78f, 0.65f, 0.38f));
            }
            else if (pillarPrefab != null)
            {
                // A 90° roll lays the pillar on its side as a lintel across the two standing
                // pillars.
                CreateVisualPart(container, pillarPrefab, new Vector3(0f, 1.55f, 0f), Quaternion.Euler(0f, 0f, 90f), new Vector3(0.38f, 0.78f, 0.38f));
            }

            // Mount the floating mystic lodestone
            GameObject lodestonePrefab = StoneGeneratorPrefabs.ResolveStoneRockItem(scene)
                ?? StoneGeneratorPrefabs.ResolvePlaceableHardRock(scene)
                ?? StoneGeneratorPrefabs.ResolveRunestonePrefab(scene);
            if (lodestonePrefab != null)
            {
                // The lodestone sits at 1.05, the same height as the cyan light.
                GameObject lodestoneVisual = CreateVisualPart(container, lodestonePrefab, new Vector3(0f, 1.05f, 0f), Quaternion.identity, new Vector3(0.46f, 0.46f, 0.46f));
                if (lodestoneVisual != null)
                {
                    // LodestoneBobber records the local position in Start and bobs around it, so
                    // the position set above is the centre of the motion.
                    lodestoneVisual.AddComponent<LodestoneBobber>();
                }
                ArcadeStoneGeneratorPlugin.Log?.LogInfo($"Mounted floating mystic lodestone ({lodestonePrefab.name}) in Stone Well!");
            }

            // Add glowing light sources (cyan aura and amber glow)
            GameObject cyanGo = new GameObject("ArcadeStoneGen_CyanLight");
            // The lights are parented to the root, not the container, so they are not part of the
            // object given to WearNTear.
            cyanGo.transform.SetParent(root.transform, false);
            cyanGo.transform.localPosition = new Vector3(0f, 1.05f, 0f);
            Light cyanLight = cyanGo.AddComponent<Light>();
            cyanLight.type = LightType.Point;
            cyanLight.color = new Color(0.25f, 0.85f, 1f); // Bright cool cyan aura glow
            cyanLight.range = 3.8f;
            cyanLight.intensity = 0.75f;
            cyanLight.shadows = LightShadows.None;

            GameObject amberGo = new GameObject("ArcadeStoneGen_AmberLight");
            amberGo.transform.SetParent(root.transform, false);
            amberGo.transform.localPosition = new Vector3(0f, 0.28f, 0f);
            Light amberLight = amberGo.AddComponent<Light>();
            amberLight.type = LightType.Point;
            amberLight.color = new Color(1f, 0.7f, 0.2f); // Warm amber glow
            amberLight.range = 2.2f;
            amberLight.intensity = 0.5f;
            amberLight.shadows = LightShadows.None;

            // Add multi-stage box collider hull so clicking reliably reaches the interaction
            BoxCollider baseColl = root.AddComponent<BoxCollider>();
            baseColl.center = new Vector3(0f, 0.08f, 0f);
            baseColl.size = new Vector3(1.7f, 0.16f, 1.7f);

            BoxCollider wallColl = root.AddComponent<BoxCollider>();
            wallColl.center = new Vector3(0f, 0.38f, 0f);
            wallColl.size = new Vector3(1.6f, 0.6f, 1.6f);

            BoxCollider leftPillarColl = root.AddComponent<BoxCollider>();
            leftPillarColl.center = new Vector3(-0.72f, 1.1f, 0f);
            leftPillarColl.size = new Vector3(0.4f, 1.4f, 0.4f);

            BoxCollider rightPillarColl = root.AddComponent<BoxCollider>();
            rightPillarColl.center = new Vector3(0.72f, 1.1f, 0f);
            rightPillarColl.size = new Vector3(0.4f, 1.4f, 0.4f);

            // Assign built container to WearNTear `m_new` so it is shown as the intact state
            var wnt = root.GetComponent<WearNTear>();
            // Only a root that already carries WearNTear receives the container.
            if (wnt != null)
            {
                wnt.m_new = container;
            }
        }

        /// <summary>
        /// Returns null for a null prefab; parent must not be null, since its transform is used
        /// directly.
        /// </summary>
        private static GameObject CreateVisualPart(GameObject parent, GameObject prefab, Vector3 localPos, Quaternion localRot, Vector3 localScale)
        {
            if (prefab == null) return null;

            GameObject clone = UnityEngine.Object.Instantiate(prefab, parent.transform, false);
            clone.name = prefab.name + "_VisualClone";
            clone.transform.localPosition = localPos;
            clone.transform.localRotation = localRot;
            clone.transform.localScale = localScale;

            // Destroy snow and wear-state visuals
            var wnt = clone.GetComponent<WearNTear>();
            if (wnt != null)
            {
                if (wnt.m_snow != null) UnityEngine.Object.DestroyImmediate(wnt.m_snow.gameObject);
                if (wnt.m_snowWorn != null) UnityEngine.Object.DestroyImmediate(wnt.m_snowWorn.gameObject);
                if (wnt.m_snowBroken != null) UnityEngine.Object.DestroyImmediate(wnt.m_snowBroken.gameObject);
                if (wnt.m_worn != null) UnityEngine.Object.DestroyImmediate(wnt.m_worn);
                if (wnt.m_broken != null) UnityEngine.Object.DestroyImmediate(wnt.m_broken);
            }

            // Destroy any remaining snow/worn child objects
            for (int i = clone.transform.childCount - 1; i >= 0; i--)
            {
                var child = clone.transform.GetChild(i);
                string n = child.name.ToLowerInvariant();
                if (n.Contains("snow") || n.Contains("worn") || n.Contains("broken"))
                {
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
                }
            }

            // Destroy behaviours and colliders
            foreach (MonoBehaviour mb in clone.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Every MonoBehaviour, including those on inactive children, is removed, so no
                // script runs on the clone.
                UnityEngine.Object.DestroyImmediate(mb);
            }
            foreach (Collider c in clone.GetComponentsInChildren<Collider>(true))
            {
                UnityEngine.Object.DestroyImmediate(c);
            }

            // Replace null or Hidden/InternalErrorShader materials with the first valid shared material
            foreach (Renderer r in clone.GetComponentsInChildren<Renderer>(true))
            {
                // The sharedMaterials getter returns a copy of the array, so changes take effect
                // only when it is assigned back.
                Material[] mats = r.sharedMaterials;
                bool modified = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    // A bad slot is filled from slot 0 only if slot 0 is valid; [A, null] becomes
                    // [A, A], while a bad slot 0 leaves the array unchanged.
                    if (mats[i] == null || mats[i].shader == null || mats[i].shader.name == "Hidden/InternalErrorShader")
                    {
                        if (mats.Length > 0 && mats[0] != null && mats[0].shader != null && mats[0].shader.name != "Hidden/InternalErrorShader")
                        {
                            mats[i] = mats[0];
                            modified = true;
                        }
                    }
                }
                if (modified)
                {
                    r.sharedMaterials = mats;
                }
            }

            return clone;
        }
    }
}
