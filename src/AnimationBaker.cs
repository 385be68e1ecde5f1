using UnityEngine;

/// <summary>
/// Bakes four frames of the Run animation into a texture, one row per frame and four pixels per
/// bone.
/// </summary>
public class AnimationBaker : MonoBehaviour
{
    Texture2D animations;
    Animator animator;

    bool generated;

    void Start()
    {
        // 256 pixels wide fits 64 bones at four pixels each.
        animations = new Texture2D(256, 256, TextureFormat.RGBA32, false);
        animator = gameObject.GetComponent<Animator>();
        generated = false;
    }

    void Update()
    {
        if (!generated)
        {
            Transform[] bones = animator.GetComponentInChildren<SkinnedMeshRenderer>().bones;
            Matrix4x4[] bindPoses = animator.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.bindposes;

            Debug.Log(bones.Length);

            for (int i = 0; i < bones.Length; i++)
            {
            }

            animator.Play("Run");
            animator.speed = 0;


            
            for (int f = 0; f < 4; f++)
            {
                // Resets the pose to the first clip's start before seeking to frame f.
                animator.runtimeAnimatorController.animationClips[0].SampleAnimation(animator.gameObject, 0);

                // the name of the animation and normalized frame
                animator.Play("Run", 0, (1f/24) * f);
                animator.speed = 0;
                // Evaluates the pose now; Play alone waits for the next animator update.
                animator.Update(0);

                for (int i = 0; i < bones.Length * 4; i++)
                {
                    Color valueToStore = Color.black;

                    // Decides which value to store in which pixel component
                    // Integer division gives the bone index; four consecutive pixels share
                    // a bone.
                    Matrix4x4 xformed = bones[i / 4].transform.localToWorldMatrix;
                    xformed *= bindPoses[i / 4];

                    if (i % 4 == 0)
                    {
                        Debug.Log(xformed.ToString());
                    }

                    // Maps rotation columns from -1..1 into the 0..1 colour range.
                    if (i % 4 == 0) // Get the X axis from the local to world matrix
                        valueToStore = new Color(xformed.GetColumn(0).x * 0.5f + 0.5f, xformed.GetColumn(0).y * 0.5f + 0.5f, xformed.GetColumn(0).z * 0.5f + 0.5f, xformed.GetColumn(0).w * 0.5f + 0.5f);
                    else if (i % 4 == 1) // Get the Y axis from the local to world matrix
                        valueToStore = new Color(xformed.GetColumn(1).x * 0.5f + 0.5f, xformed.GetColumn(1).y * 0.5f + 0.5f, xformed.GetColumn(1).z * 0.5f + 0.5f, xformed.GetColumn(1).w * 0.5f + 0.5f);
                    else if (i % 4 == 2) // Get the Z axis from the local to world matrix
                        valueToStore = new Color(xformed.GetColumn(2).x * 0.5f + 0.5f, xformed.GetColumn(2).y * 0.5f + 0.5f, xformed.GetColumn(2).z * 0.5f + 0.5f, xformed.GetColumn(2).w * 0.5f + 0.5f);
                    else if (i % 4 == 3) // Get the position of the joint
                        valueToStore = new Color(xformed.GetColumn(3).x * 0.25f + 0.25f, xformed.GetColumn(3).y * 0.25f + 0.25f, xformed.GetColumn(3).z * 0.25f + 0.25f, xformed.GetColumn(3).w * 0.25f + 0.25f);
                    
                    // Set the pixel on the texture
                    animations.SetPixel(i, f, valueToStore);
                }
            }

            // Encoding to PNG happens before Apply; the file is written from the pixel data set
            // above.
            byte[] bytes = animations.EncodeToPNG();

            animations.Apply();

            System.IO.File.WriteAllBytes((Application.dataPath + "/MyAnimations.png"), bytes);
        }

        // Set outside the if so baking runs once, on the first Update.
        generated = true;
    }
}
