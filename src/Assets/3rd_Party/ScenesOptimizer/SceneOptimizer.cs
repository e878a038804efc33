/*
 * Walks this object and every descendant once at Start, turning off shadow casting, shadow
 * receiving, light probes and reflection probes on each MeshRenderer and disabling Light
 * components. Materials on those renderers whose shader name matches a configured entry get the
 * mapped replacement shader. BeginOptimize must build shadersMap before Traverse reads it, and the
 * three counters are logged once the recursion ends.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class SceneOptimizer : MonoBehaviour
{
    public ReplaceShader[] replaceShaders;

    /// <summary>
    /// Keyed by exact shader name, as matched against material.shader.name, so the lookup is
    /// case-sensitive.
    /// </summary>
    private Dictionary<string, Shader> shadersMap;

    /// <summary>
    /// These counters are never reset, so they only hold per-run totals because BeginOptimize runs
    /// once from Start.
    /// </summary>
    private int statsProcessed;
    private int statsShadersReplaced;
    private int statsLightsDisabled;

    private void Start()
    {
        BeginOptimize();
    }
    
    private void BeginOptimize()
    {
        shadersMap = new Dictionary<string, Shader>();
        
        // create mappings of original shader to replacements
        
        foreach (var rs in replaceShaders)
        {
            // Entries without a replacement are dropped. If the same original name appears twice,
            // the later entry overwrites the earlier one.
            if (rs.replacementShader != null)
                shadersMap[rs.original] = rs.replacementShader;
        }

        Debug.Log("SceneOptimizer: Optimizing scene: " + gameObject.name);
        
        // begin the optimization process
        Traverse(gameObject);
        
        Debug.Log("SceneOptimizer: Processed " + statsProcessed + " objects");
        Debug.Log("SceneOptimizer: Replaced " + statsShadersReplaced + " shaders");
        Debug.Log("SceneOptimizer: Disabled " + statsLightsDisabled + " lights");
    }


    /// <summary>
    /// Depth-first recursion that counts the root itself and also reaches inactive children, since
    /// transform children include them.
    /// </summary>
    private void Traverse(GameObject obj)
    {
        ++statsProcessed;
        
        var rnd = obj.GetComponent<MeshRenderer>();
        
        if (rnd != null)
        {
            // disable shadow related settings
            
            rnd.receiveShadows = false;
            rnd.shadowCastingMode = ShadowCastingMode.Off;
            rnd.useLightProbes = false;
            rnd.reflectionProbeUsage = ReflectionProbeUsage.Off;
            
            if (Application.isPlaying)
            {
                // get the shared materials used by the renderer

                var mats = rnd.sharedMaterials;      

                foreach (var m in mats)
                {
                    // if original material shader is found in list of shaders to replace
                    
                    if (m != null && shadersMap.ContainsKey(m.shader.name))
                    {
                        // replace shader on the material
                        
                        m.shader = shadersMap[m.shader.name];
                        ++statsShadersReplaced;
                    }
                }
            }
            else    // when building/optimizing the scene
            {
                // get the original referenced materials (no clone)
                
                var mats = rnd.sharedMaterials;
                
                foreach (var m in mats)
                {
                    if (m != null)
                    {
                        if (shadersMap.ContainsKey(m.shader.name))//是否包含的在shader 関電部分
                        {
                            m.shader = shadersMap[m.shader.name];//是，修改shader
                            ++statsShadersReplaced;
                        }
                    }
                }
            }
        }
        
        // GetComponent returns only the first Light, so a second Light on the same object stays
        // enabled.
        var light = obj.GetComponent<Light>();
        
        if (light != null)
        {
            light.enabled = false;
            ++statsLightsDisabled;
        }
        
        for (int i = 0; i < obj.transform.childCount; ++i)
        {
            var child = obj.transform.GetChild(i);
            
            // recursive call on all child objects
            
            Traverse(child.gameObject);
        }
    }
}
