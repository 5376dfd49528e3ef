/*
 * Drives a paged text popup with an optional 3D mascot. SetDescription lets the label wrap the
 * text at half the screen width, splits the result into lines and groups them into pages of
 * m_descMaxLines. Each further ShowPage call then shows the next page. m_currentPage and
 * m_totalPages carry the paging state between calls, and Hide clears them. LoadMascot stores the
 * controller that ShowMascot, HideMascot, PlayMascotAnim and SetMascotOffset use, so it must
 * succeed first. SetBtnCallback routes the OK/next button.
 */
using UnityEngine;

public class MascotPopup : MonoBehaviour {
	// Public Members
	[SerializeField] private UILabel m_title;
	[SerializeField] private UILabel m_description;
	[SerializeField] private UIButtonMessage	m_okOrNextBtn;
	[SerializeField] private UILabel m_btnText;
	
	[SerializeField] private Transform m_mascotCameraPos;
	
	// Private members
	private MascotController	m_mascot;
	
	private string[] m_bufferStrings;
	
	/// <summary>
	/// World-space offset added to the camera anchor's position when a loaded mascot is placed.
	/// </summary>
	private Vector3 m_mascotDefaultOffset = new Vector3(-6,-4,15);
	
	private int m_totalPages;
	private int m_currentPage;
	
	[SerializeField] private int m_descMaxLines = 3;
	
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Set Title
	public void SetTitle(string p_title){
		this.m_title.text = p_title;
	}
	
	// Set SubTitle
	public bool SetDescription(string p_desc){
		// Assign to label
		this.m_description.lineWidth	= (int)(Screen.width * 0.5f);
		this.m_description.multiLine	= true;
		this.m_description.text 		= p_desc;
			
		// Split the string by \n, and then store it in an array
		this.m_bufferStrings 			= this.m_description.processedText.Split('\n');
		// Calculate total pages
		this.m_totalPages				= (this.m_bufferStrings.Length + this.m_descMaxLines - 1) / this.m_descMaxLines;
		
		Dbg.Log(string.Format("[Info] There're {0} lines, {1} page(s) for the subtitle",this.m_bufferStrings.Length, this.m_totalPages), Dbg.NBLogType.COMMON_LOG);
		
		// With a single page, the full text just assigned stays on the label, and m_currentPage is
		// not advanced.
		if(this.m_totalPages > 1){
			// Show first page 1
			ShowPage();
		}
		
 		// True only when pages remain after the first one was shown, telling the caller to keep
 		// calling ShowPage.
 		if(this.m_totalPages <= 1 || this.m_currentPage >= this.m_totalPages){
			return false;
		}
		
		return true;
	}
	
	// Display page
	public	bool ShowPage(){
		string _descBuffer	= string.Empty;
		int _lastLine;
	
		_lastLine	= (this.m_currentPage+1)*this.m_descMaxLines;
	
		if(_lastLine > this.m_bufferStrings.Length){
			_lastLine	= this.m_bufferStrings.Length;
		}

		Dbg.Log("[Info] Current page index: " + this.m_currentPage, Dbg.NBLogType.COMMON_LOG);
		Dbg.Log(string.Format("[Info] Init index: {0},last index: {1}",this.m_currentPage*m_descMaxLines, _lastLine), Dbg.NBLogType.COMMON_LOG);

		for(int j = this.m_currentPage*m_descMaxLines; j < _lastLine; j++ ){
			_descBuffer += this.m_bufferStrings[j] + " ";
		}

		Dbg.Log("[Info] String to assign: " + _descBuffer, Dbg.NBLogType.COMMON_LOG);
	
		m_description.text = _descBuffer;
	
		m_currentPage++;
	
		// False once the last line is on screen, so true means a further ShowPage call still has
		// text to show.
		if(_lastLine == this.m_bufferStrings.Length){
			return false;
		}
	
		if(this.m_currentPage >= this.m_totalPages){
			return false;
		}
		
		return true;
	}
	
	// Show
	public void Show(){
		this.gameObject.SetActiveRecursively(true);
	}
	
	// Hide
	public void Hide(){
		// Resetting the paging state lets the next SetDescription start again from page 0.
		this.m_currentPage	 = 0;
		this.m_totalPages 	 = 0;
		this.m_bufferStrings = null;
		this.gameObject.SetActiveRecursively(false);
	}
	
	// Load Mascot
	public void LoadMascot(string p_mascotPath){
		// Load mascot in resources
		Object _gameObj	= Resources.Load(p_mascotPath);
		
		if(_gameObj != null){
			// Instantiate game object
			GameObject _obj	= Instantiate(_gameObj) as GameObject;
			
			if(_obj != null){
				// Find controller
				this.m_mascot	= _obj.GetComponent<MascotController>();
				
				if(this.m_mascot == null){
					Dbg.LogError("[Error] Unable to find mascot model in path: " + p_mascotPath, Dbg.NBLogType.COMMON_ERROR);
				}else{
					// Setting mascot position
					this.m_mascot.transform.position	= m_mascotCameraPos.transform.position + m_mascotDefaultOffset;
				}
			}else{
				Dbg.LogError("[Error] Unable to find mascot model in path: " + p_mascotPath, Dbg.NBLogType.COMMON_ERROR);
			}
		}else{
			Dbg.LogError("[Error] Unable to find mascot model in path: " + p_mascotPath, Dbg.NBLogType.COMMON_ERROR);
		}
	}
	
	// Show Mascot
	public	void	ShowMascot(){
		this.m_mascot.Show();
	}
	
	// Hide Mascot
	public	void	HideMascot(){
		this.m_mascot.Hide();
	}
	
	// Play Mascot Animation
	public	void	PlayMascotAnim(string p_anim){
		this.m_mascot.PlayAnim(p_anim);
	}
	
	// Set mascot offset
	public void	SetMascotOffset(Vector3 p_offset){
		// Translate moves the mascot relative to where it is, in its local space, so repeated
		// calls add up.
		this.m_mascot.transform.Translate(p_offset);
	}
	
	// Set Btn Callback
	public void	SetBtnCallback(GameObject p_target, string p_callbackName){
		this.m_okOrNextBtn.target			= p_target;
		this.m_okOrNextBtn.functionName 	= p_callbackName;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
