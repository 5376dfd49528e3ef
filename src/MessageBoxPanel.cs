/// <summary>
/// Panel with no behaviour of its own; everything comes from NBUIMenuPanel.
/// </summary>
public class MessageBoxPanel : NBUIMenuPanel
{
// Use this for initialization
    private void Start() 
	{
	
	}
    // Update is called once per frame
    private void Update() 
	{
	
	}

}
