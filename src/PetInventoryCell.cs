using UnityEngine;

using PetDetails = Models.PetDetails;

/// <summary>
/// Pet inventory cell.Omit pet's level and exp of UI
/// </summary>
public class PetInventoryCell : NBUIGridCell<PetDetails>
{
	// Adding Ui item frame's sprite component
	[SerializeField] private UISprite m_frameSprite;
	// Attaching pet's icon texture
	[SerializeField] private UISprite m_iconSprite;
	
	/// <summary>
	/// Assigning null stores it but leaves the previous sprites showing.
	/// </summary>
	public override PetDetails data
	{
		set
		{
			m_data = value;
			if(null == m_data)
				return;
			SetFrameSprite(m_data.PetFrameName);
			SetIconSprite(m_data.PetIconPath);
		}
	}
	
	/// <summary>
	/// Sets the frame sprite.
	/// </summary>
	/// <param name='p_spriteName'>
	/// P_sprite name.
	/// </param>
	private void SetFrameSprite(string p_spriteName)
	{
		// Missing sprite references are skipped so the cell works with either one left unset.
		if(null != m_frameSprite)
		{
			m_frameSprite.spriteName = p_spriteName;
		}
	}
	
	/// <summary>
	/// Sets the icon sprite.
	/// </summary>
	/// <param name='p_spriteName'>
	/// P_sprite name.
	/// </param>
	private void SetIconSprite(string p_spriteName)
	{
		if(null != m_iconSprite)
		{
			m_iconSprite.spriteName = p_spriteName;
		}
	}
}
