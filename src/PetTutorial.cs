/// <summary>
/// This class implements the pet animation tutorial.
/// </summary>
public class PetTutorial : Tutorial
{
}
