/*
 * Counts the wood delivered to it and rewards each tenth piece. Every multiple of 10 spawns an NPC
 * at NPC_SpawnPoint with particles and a sound, and the first multiple also spawns FinishCreate.
 */
using UnityEngine;

public class WoodConsumer : MonoBehaviour
{
    public int TotalConsumed;
    public GameObject FinishCreate;
    public GameObject NPC;

    public Transform NPC_SpawnPoint;

    public TextMesh woodText;

    public Transform displayerTR;

    public ParticleSystem PowerUpParticle;
    public AudioClip PowerUpSound;
    public float width;
    public float height;

    /// <summary>
    /// Runs in the editor when values change, and resizes the displayer to width on x and height on
    /// z.
    /// </summary>
    private void OnValidate()
    {
        if(displayerTR!=null){
            displayerTR.localScale = new Vector3(width, 1, height);
        }
    }

    private void UpdateText()
    {
      if(woodText==null) return;
        woodText.text = TotalConsumed.ToString();
    }

    private void Start()
    {
        UpdateText();
    }

    public bool ConsumeWood(int count)
    {
        // A count of zero returns false with no change, and any other count returns true. Pieces
        // are counted one at a time so no multiple of 10 is skipped: going from 8 by 5 passes 10
        // and spawns once.
        if (count == 0) return false;

        for (int i = 0; i < count; i++)
        {
            TotalConsumed++;
            if (TotalConsumed == 10)
            {
                Instantiate(FinishCreate, transform.position, transform.rotation);
                Instantiate(this.NPC, this.NPC_SpawnPoint.position, Quaternion.identity);

                PowerUpParticle.Play();
                SFX.instance.PlaySound(PowerUpSound);
            }
            else if (TotalConsumed != 0 && TotalConsumed % 10 == 0)
            {
                Instantiate(this.NPC, this.NPC_SpawnPoint.position, Quaternion.identity);
                PowerUpParticle.Play();
                SFX.instance.PlaySound(PowerUpSound);
            }
        }

        UpdateText();
        return true;
    }
}
