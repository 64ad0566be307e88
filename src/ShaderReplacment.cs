/*
 * Swaps the shaders on the bundle's materials for shaders with matching roles that the running
 * game has loaded. findShadersByName fills the shaders list from shaderlist through Shader.Find.
 * ReplaceShadersInObject works separately: it walks each renderer's shared materials and, for
 * shader names that carry the bundle's prefix, builds a new name and looks it up directly with
 * Shader.Find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LorleLia
{
    public class ShaderReplacment
    {


        /// <summary>
        /// Shader.Find returns null for names the game has not loaded, and those names are left
        /// out.
        /// </summary>
        public List<Shader> shaders = new List<Shader>();

        public string[] shaderlist = new string[]
        {
            "Custom/AlphaParticle",
            "Custom/Blob",
            "Custom/Bonemass",
            "Custom/Clouds",
            "Custom/Creature",
            "Custom/Decal",
            "Custom/Distortion",
            "Custom/Flow",
            "Custom/FlowOpaque",
            "Custom/Grass",
            "Custom/GuiScroll",
            "Custom/Heightmap",
            "Custom/icon",
            "Custom/InteriorSide",
            "Custom/LitGui",
            "Custom/LitParticles",
            "Custom/mapshader",
            "Custom/ParticleDecal",
            "Custom/Piece",
            "Custom/Player",
            "Custom/Rug",
            "Custom/ShadowBlob",
            "Custom/SkyboxProcedural",
            "Custom/SkyObject",
            "Custom/StaticRock",
            "Custom/Tar",
            "Custom/Trilinearmap",
            "Custom/UI/BGBlur",
            "Custom/Vegetation",
            "Custom/Water",
            "Custom/WaterBottom",
            "Custom/WaterMask",
            "Custom/Yggdrasil",
            "Custom/Yggdrasil/root",
            "Hidden/BlitCopyHDRTonemap",
            "Hidden/Dof/DepthOfFieldHdr",
            "Hidden/Dof/DX11Dof",
            "Hidden/Internal-Loading",
            "Hidden/Internal-UIRDefaultWorld",
            "Hidden/SimpleClear",
            "Hidden/SunShaftsComposite",
            "Lux Lit Particles/ Bumped",
            "Lux Lit Particles/ Tess Bumped",
            "Particles/Standard Surface2",
            "Particles/Standard Unlit2",
            "Standard TwoSided",
            "ToonDeferredShading2017",
            "Unlit/DepthWrite",
            "Unlit/Lighting",
        };

        /// <summary>
        /// The list is never cleared, so each call appends the shaders it finds again; the
        /// ZNetScene prefix calls this on every scene Awake.
        /// </summary>
        public void findShadersByName()
        {
            foreach (string shadName in this.shaderlist)
            {
                Shader shader = Shader.Find(shadName);
                if (shader != null)
                    this.shaders.Add(shader);

            }


        }


        /// <summary>
        /// Edits shared materials, so the new shader applies to the material assets and to every
        /// renderer that uses them.
        /// </summary>
        public void ReplaceShadersInObject(GameObject gameObject)
        {
         
            if (gameObject == null)
                return;
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            if (renderers == null || renderers.Length == 0)
                return;
            foreach (Renderer renderer in renderers)
            {
                // sharedMaterials gives the material assets themselves without making per-renderer
                // copies.
                Material[] sharedMaterials = renderer.sharedMaterials;
                if (sharedMaterials != null && sharedMaterials.Length != 0)
                    fixMaterial(sharedMaterials);
            }
        }

        private void fixMaterial(Material[] shared)
        {
            foreach (Material material in shared)
            {
                if (material == null)
                    continue;
                Shader shader = material.shader;
                if (shader == null)
                    continue;
                string name = shader.name;
                if (name == "Standard")
                    continue;
                // Only shaders whose name contains Brivovel are remapped. All others, including
                // Standard, are left unchanged.
                if (name.Contains("Brivovel"))
                {
                    this.setProperValue(material, name);
                }
            }
        }

        private void setProperValue(Material material, string shaderName)
        {
            // The Brivovel prefix is mapped to Custom first. checkNaming then redirects the
            // particle families to their own prefixes.
            String toShader = shaderName.Replace("Brivovel", "Custom");
            toShader = this.checkNaming(toShader);
            Shader newShader = Shader.Find(toShader);
            // When the mapped name is unknown to the game, the material keeps its bundle shader
            // and only a warning is logged.
            if (newShader == null)
            {
                Debug.LogWarning("Shader not found " + toShader);
            }
            else
                material.shader = newShader;


        }

        /// <summary>
        /// Every check tests the original name, so a later match overwrites the result of an
        /// earlier one. For example, "Brivovel/Standard Unlit" becomes "Particles/Standard Unlit2".
        /// </summary>
        private string checkNaming(String name)
        {
            String toShader = name;
            // A name containing "Tess Bumped" matches both Bumped checks, and both give the same
            // result, e.g. "Custom/Tess Bumped" becomes "Lux Lit Particles/Tess Bumped".
            if (name.Contains("Bumped"))
                toShader = name.Replace("Custom", "Lux Lit Particles");
            if (name.Contains("Tess Bumped"))
                toShader = name.Replace("Custom", "Lux Lit Particles");
            // Traced example: "Custom/Standard Surface" becomes "Particles/Standard Surface", then
            // "Particles/Standard Surface2". A name that already ended in Surface2 would become
            // Surface22 at the second step, and the third Replace turns it back into Surface2.
            if (name.Contains("Standard Surface"))
            {
                toShader = name.Replace("Custom", "Particles");
                toShader = toShader.Replace("Standard Surface", "Standard Surface2");
                toShader = toShader.Replace("Standard Surface22", "Standard Surface2");
            }
            // Same three steps for the unlit family; because this check comes last, it wins over
            // any earlier match.
            if (name.Contains("Standard Unlit"))
            {
                toShader = name.Replace("Custom", "Particles");
                toShader = toShader.Replace("Standard Unlit", "Standard Unlit2");
                toShader = toShader.Replace("Standard Unlit22", "Standard Unlit2");
            }
            return toShader;
        }

    }
}
