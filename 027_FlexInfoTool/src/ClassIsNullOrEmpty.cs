using System.Reflection;

namespace FlexInfoTool
{
	public class ClassIsNullOrEmpty
	{
		/// <summary>
		///     Used to check of all the string properties of a class/object are null or empty.
		/// </summary>
		/// <param name="myObject">The class/object any.</param>
		/// <returns>True -> All properties are null, false -> At least one property is not null.</returns>
		public static bool IsAllNullOrEmpty(object myObject)
		{
			// Only public string properties are checked. An object with no string properties
			// counts as all empty, and a null argument throws.
			foreach (var pi in myObject.GetType().GetProperties())
			{
				if (pi.PropertyType == typeof(string))
				{
					var value = (string) pi.GetValue(myObject);
					if (!string.IsNullOrEmpty(value))
					{
						return false;
					}
				}
			}

			return true;
		}


		/// <summary>
		///     Used to check if at least one string propery value of a class/object is null or empty.
		/// </summary>
		/// <param name="myObject">The class/object any.</param>
		/// <returns>True -> at least one property is null out of all, false -> Not any property is null.</returns>
		public static bool IsAnyNullOrEmpty(object myObject)
		{
			// An object with no string properties returns false here.
			foreach (var pi in myObject.GetType().GetProperties())
			{
				if (pi.PropertyType == typeof(string))
				{
					var value = (string) pi.GetValue(myObject);
					if (string.IsNullOrEmpty(value))
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
