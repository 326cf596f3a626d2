/*
 * Writes fixed render queue values into the materials of every Renderer under this object,
 * inactive ones included, on Start and on each enable. Slot i of each renderer gets m_queues[i],
 * and slots beyond either array are left alone.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour
{
    public bool sharedRenderQueue = false;

    [SerializeField]
    protected int[] m_queues = new int[]{5000};

    protected void Start()
    {
        SetRenderQueues();
    }

    protected void SetRenderQueues()
    {
        Renderer[] goArray = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer go in goArray)
        {
            Material[] mats = null;
            // sharedMaterials edits the material assets themselves, affecting every renderer that
            // uses them, while materials works on per-renderer copies.
            if(sharedRenderQueue)
            {
                mats = go.sharedMaterials;
            }
            else
            {
                mats = go.materials;
            }
            for(int i = 0; i < mats.Length && i < m_queues.Length; ++i)
            {
                mats[i].renderQueue = m_queues[i];
            }
        }
    }
	private void OnEnable()
	{
		SetRenderQueues();
	}

    public int getFirstRenderQueueValue()
    {
        if(m_queues.Length >= 1)
        {
            return m_queues[0];
        }
        return 5000;
    }
}
