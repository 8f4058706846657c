/*
 * Gives every popup a shared lifecycle: the manager links itself through SetPopupManager, then
 * calls the show and hide hooks, which update m_isActive and raise the matching events. Confirm
 * and cancel buttons report a yes/no result through PopupUIButtonCallback; cancel, and the Android
 * back button, also ask the manager to hide the popup. While active, a popup refreshes its labels
 * when a gold or gem shop popup signals an update.
 */
using UnityEngine;

public abstract class PopupUIBase : UIBase {
	public delegate void PopupUIButtonDelegate( PopupUIBase popup, bool yes );
	public event PopupUIButtonDelegate PopupUIButtonCallback;

	public delegate void PopupUIDelegate( PopupUIBase popup );
	public event PopupUIDelegate PopupUIAboutToShowCallback;
	public event PopupUIDelegate PopupUIAboutToHideCallback;

	public tk2dUIItem		m_confirmBtn;
	public tk2dUIItem		m_cancelBtn;
	public Vector2			m_defaultPos;

	protected PopupManager	m_manager;
	protected POPUP_TYPE 	m_type;
	protected bool 			m_isAppeared;
	protected bool 			m_isActive;
	protected string 		m_layerName;


	protected virtual void Awake() {
		m_layerName = string.Empty;
		m_isAppeared = false;
	}

	protected virtual void Start() {

	}

	/// <summary>
	/// Applies the sorting layer to every child renderer and canvas, including inactive ones;
	/// repeating the current name does nothing.
	/// </summary>
	public void SetPopupLayerName( string name ) {
		if( m_layerName == name ) {
			// only do once
			return;
		}
		m_layerName = name;

		Canvas[] canvasComps = GetComponentsInChildren<Canvas>( true );
		Renderer[] comps = GetComponentsInChildren<Renderer>( true );
		for( int i = 0; i < comps.Length; i++ ) {
			comps[ i ].sortingLayerName = name;
		}
		for( int i = 0; i < canvasComps.Length; i++ ) {
			canvasComps[ i ].sortingLayerName = name;
		}
	}

	/// <summary>
	/// The popup listens to the manager's update event from here on, then subclasses get their
	/// setup hook.
	/// </summary>
	public void SetPopupManager( PopupManager manager ) {
		m_manager = manager;
		m_manager.PopupUIUpdateCallback += PopupUIUpdateCallback;
		OnPopupManagerAssigned();
	}

	protected virtual void OnPopupManagerAssigned() {

	}

	public virtual void PopupAboutToShow() {
		m_isActive = true;
		if( PopupUIAboutToShowCallback != null ) {
			PopupUIAboutToShowCallback( this );
		}
	}

	public virtual void PopupDidShown() {
		
	}

	public virtual void PopupAboutToHide() {
		m_isActive = false;
		if( PopupUIAboutToHideCallback != null ) {
			PopupUIAboutToHideCallback( this );
		}
	}

	public virtual void PopupDidHidden() {
		
	}

	protected virtual void UpdateUILabelsCallback() {

	}

	public virtual void ConfirmButtonClicked( tk2dUIItem item ) {
		ButtonClicked( item );
		TriggerCallback( true );
	}

	public virtual void CancelButtonClicked( tk2dUIItem item ) {
		CancelButtonClicked( item, true, true );
	}

	/// <summary>
	/// The no result is reported before hiding, so listeners run while the popup is still shown.
	/// </summary>
	protected virtual void CancelButtonClicked( tk2dUIItem item, bool hidePopup, bool hideBlocker ) {
		ButtonClicked( item );
		TriggerCallback( false );
		if( hidePopup ) {
			m_manager.HidePopup( hideBlocker, true );
		}
	}

	public void ShowProgressUI() {
		if( m_manager != null ) {
			m_manager.ShowProgressUI();
		}
	}

	public void HideProgressUI() {
		if( m_manager != null ) {
			m_manager.HideProgressUI();
		}
	}

	protected void TriggerCallback( bool yes ) {
		if( PopupUIButtonCallback != null ) {
			PopupUIButtonCallback( this, yes );
		}
	}

	public void SetIsAppeared( bool value ) {
		m_isAppeared = value;
	}

	public void SetPopupUIType( POPUP_TYPE type ) {
		m_type = type;
	}

	/// <summary>
	/// The sender's type decides: only gold or gem shop updates cause a label refresh, and only
	/// while this popup is active.
	/// </summary>
	public void PopupUIUpdateCallback( PopupUIBase popup ) {
		if( m_isActive ) {
			switch( popup.PopupUIType ) {
			case POPUP_TYPE.GOLD_SHOP:
			case POPUP_TYPE.GEM_SHOP:
				UpdateUILabelsCallback();
				break;
			}
		}
	}

	public POPUP_TYPE PopupUIType {
		get { return m_type; }
	}

	public PopupManager Manager {
		get { return m_manager; }
	}

	public virtual void HandleAndroidBackButton() {
		CancelButtonClicked( null );
	}
}
