namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Gets an adapter from any object: the object itself when it is a T, else what its
	/// IAdaptable gives, else null.
	/// </summary>
	public static class Adaptable
	{
		public static T GetAdapter<T>(object o) where T : class
		{
			if (o is T t)
			{
				return t;
			}
			return (o as IAdaptable)?.GetAdapter<T>();
		}
	}
}
