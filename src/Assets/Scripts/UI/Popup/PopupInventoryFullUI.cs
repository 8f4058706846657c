/*
 * Handles the full-inventory popup's two buttons. One goes to the hive menu scene. The other hides
 * this popup and opens the inventory expand popup, or shows a max-capacity message if the cap is
 * already reached.
 */
using UnityEngine;

public class PopupInventoryFullUI : PopupUIBase 
{
	public tk2dUIItem m_disenchantBtn;
	public tk2dUIItem m_expandBtn;
	
	public void DisenchantButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LoadingManager.Instance.LoadScene(SCENE_TYPE.HIVE_MENU_SCENE);
	}
	
	public void ExpandButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		m_manager.HidePopup();
		
		if(!ParseManager.Instance.IsInventoryCapMax()){
			PopupExpandUI popup = (PopupExpandUI)m_manager.GetPopup(POPUP_TYPE.INVENTORY_EXPAND);
			popup.SetExpandType(EXPAND_BOX_TYPE.INVENTORY);
			m_manager.ShowPopup(popup);
		}else{ // max inv cap
			m_manager.ShowBasicMessagePopup(Language.Get("msg_max_inv_cap", "Message"));
		}
		
	}
}
