/// <summary>
/// Empty class; its parameterless constructor does nothing and it has no state.
/// </summary>
public class clProduct
{
	public clProduct()
	{
	}
}
