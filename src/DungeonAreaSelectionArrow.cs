/*
 * Animates a directional hint made of several sprites: while Shine is set, a white highlight steps
 * to the next sprite every 0.3 s over the grey ones. FadeOut waits a delay, fades all sprites to
 * transparent, marks the owning panel as scrolled and deactivates the arrow.
 */
using UnityEngine;
using System.Collections;

public class DungeonAreaSelectionArrow : MonoBehaviour
{
	public DungeonAreaSelectPanel ParentPanel;
	
	[SerializeField]
	private UISprite[] m_arrows;
	public bool Shine = false;

	private float timer = 0f;
	private int index = 0;
	float next = 0.3f;
	
	void OnEnable ()
	{
		Shine = true;
	}
	
	void OnDisable ()
	{
		Shine = false;
	}
	
	void Start()
	{
		foreach (var temp in m_arrows)
		{
			temp.color = new Color(0.6f, 0.6f, 0.6f, 1f);
		}
	}
	
	void Update ()
	{
		if (Shine)
		{
			timer += Time.deltaTime;
			if (timer > next)
			{
				index++;
				// Wraps the highlight; with 3 sprites the index runs 1, 2, 0, 1.
				index = index % m_arrows.Length;
				for (int i = 0; i < m_arrows.Length; i++)
				{
					if (i == index)
					{
						m_arrows[index].color = Color.white;
					}
					else
					{
						m_arrows[i].color = new Color(0.6f, 0.6f, 0.6f, 1f);
					}
					
				}
				timer = 0f;
			}
		
		}
	}
	
	public void FadeOut(float p_delay = 3)
	{
		// Coroutines cannot start on an inactive object, so an inactive arrow ignores the call.
		if(gameObject.active)
			StartCoroutine(StartFadeOut(p_delay, 0.8f));
	}
	
	IEnumerator StartFadeOut(float p_delay, float p_speed)
	{
		float delayTimer = 0f;
		while(delayTimer < p_delay)
		{
			delayTimer+= Time.deltaTime;
			yield return null;
		}
		
		Shine = false;
		foreach(var temp in m_arrows)
		{
			temp.color = new Color(0.6f, 0.6f, 0.6f, 1f);
		}
		
		float alpha = 1f;
		while(alpha > 0)
		{
			foreach (var temp in m_arrows)
			{
				temp.color = new Color(0.6f, 0.6f, 0.6f, alpha);
			}
			// At speed 0.8 alpha drops from 1 to 0 in about 1.25 s.
			alpha -= Time.deltaTime * p_speed;
			yield return null;
		}
		// ParentPanel must already be set; the select panel assigns it in its OnEnable.
		ParentPanel.IsScrolled= true;
		gameObject.SetActiveRecursively(false);
	}
	
}
