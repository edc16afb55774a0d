/*
 * Contract for named, taggable database items that give their XML as a string.
 */
namespace Ralnevan.SimpleDB
{
	public interface IDatabaseObject
	{
		string Name { get; set; }
		object Tag { get; set; }
		string WriteXml();
	}
}
