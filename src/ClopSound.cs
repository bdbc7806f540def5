/*
 * Plays a footstep sound once each time a downward ray from this object first touches ground,
 * picking a random clip by surface. On a Terrain, the surface is the terrain layer with the
 * highest splat weight under the hit point, matched by its diffuse texture against the Albedo of
 * each TextureSounds entry. Other colliders are matched by the exact names "WoodSurface" and
 * "StoneSurface". The step flag allows one sound per contact and is cleared only when the ray
 * misses, so the object must rise beyond height before the next sound. Quiet, Loud and Default
 * shift the volume relative to the AudioSource's starting volume.
 */
using System;
using UnityEngine;

public class ClopSound : MonoBehaviour
{
    private AudioSource sound;
    /// <summary>
    /// Read from the AudioSource in Start; Quiet, Loud and Default offset from it, so 0.5 gives
    /// 0.3, 0.8 and 0.5 respectively.
    /// </summary>
    private float DefaultVolume;
    [SerializeField] private TextureSound[] TextureSounds;
    [SerializeField] private TextureSound WoodTextureSound;
    [SerializeField] private TextureSound StoneTextureSound;

    [SerializeField, Range(1,2)] float pitchModifier = 1;
    /// <summary>
    /// Ray length in world units; a hit within this distance counts as ground contact.
    /// </summary>
    [SerializeField, Range(0,1)] float height;

    /// <summary>
    /// True once a sound has played for the current contact; AirborneCheck resets it when the ray
    /// stops hitting anything.
    /// </summary>
    private bool step = false;

    [Serializable]
    class TextureSound
    {
        public Texture Albedo;
        public AudioClip[] Clip;
    }

    void Start()
    {
        sound = GetComponent<AudioSource>();    
        DefaultVolume = sound.volume;
    }

    public void Quiet()
    {
        sound.volume = DefaultVolume - 0.2f; 
    }

    public void Loud()
    {
        sound.volume = DefaultVolume + 0.3f;
    }

    public void Default()
    {
        sound.volume = DefaultVolume;
    }

    void Update()
    {
        AirborneCheck();
    }

    /// <summary>
    /// Returns true when nothing lies within height below the object; Update ignores the result and
    /// relies on the changes this makes to step and the AudioSource.
    /// </summary>
    bool AirborneCheck()
    {
        RaycastHit hit;
        Vector3 from = transform.position;

        if (Physics.Raycast(from, Vector3.down, out hit, height))
        {
            Debug.DrawLine(from, hit.point, Color.red);

            if (hit.collider.TryGetComponent(out Terrain terrain))
            {
                // Определение текстуры под ногой на Terrain
                Vector3 terrainPos = hit.point - terrain.transform.position;
                // The hit point becomes a 0..1 fraction of the terrain size and is then scaled to
                // alphamap cells: with size.x 100, alphamapWidth 512 and a local x of 25, mapX is
                // 128.
                Vector3 normalizedPos = new Vector3(terrainPos.x / terrain.terrainData.size.x,
                                                     0,
                                                     terrainPos.z / terrain.terrainData.size.z);
                int mapX = Mathf.FloorToInt(normalizedPos.x * terrain.terrainData.alphamapWidth);
                int mapZ = Mathf.FloorToInt(normalizedPos.z * terrain.terrainData.alphamapHeight);

                float[,,] splatmap = terrain.terrainData.GetAlphamaps(mapX, mapZ, 1, 1);

                int layerIndex = 0;

                // A 1x1 sample has one entry per layer in its third dimension, so Length equals
                // the layer count; the loop keeps the index of the largest weight.
                for (int i = 1; i < splatmap.Length; i++)
                {
                    if(splatmap[0, 0, i] > splatmap[0, 0, layerIndex])
                    {
                        layerIndex = i;
                    }
                }

                
                foreach (TextureSound item in TextureSounds)
                {
                    if(item.Albedo == terrain.terrainData.terrainLayers[layerIndex].diffuseTexture)
                    {
                        if (step)
                            break;

                        // Int Random.Range excludes its upper bound, so count runs from 0 to
                        // Length - 1; pitch is 1 to 1.2 times pitchModifier.
                        sound.pitch = UnityEngine.Random.Range(1f, 1.2f) * pitchModifier;
                        int count = UnityEngine.Random.Range(0, item.Clip.Length);
                        sound.clip = item.Clip[count];
                        sound.Play();
                        step = true;
                        break;                            
                    }
                }
            }
            else
            {
                if (hit.collider.name == "WoodSurface")
                {
                    if (step)
                        return false;

                    sound.pitch = UnityEngine.Random.Range(1f, 1.2f) * pitchModifier;
                    int count = UnityEngine.Random.Range(0, WoodTextureSound.Clip.Length);
                    sound.clip = WoodTextureSound.Clip[count];
                    sound.Play();
                    step = true;
                }
                else if (hit.collider.name == "StoneSurface")
                {
                    if (!step)
                    {
                        // Stone uses a higher pitch range, 1.2 to 1.4 times pitchModifier.
                        sound.pitch = UnityEngine.Random.Range(1.2f, 1.4f) * pitchModifier;
                        int count = UnityEngine.Random.Range(0, StoneTextureSound.Clip.Length);
                        sound.clip = StoneTextureSound.Clip[count];
                        sound.Play();
                        step = true;
                    }
                }
            }

            return false;
        }
        else
        {
            Debug.DrawRay(from, Vector3.down * height, Color.green);
            step = false;
            return true;
        }
    }
}
