/*
 * A store of string values under string keys that adds no members of its own.
 */
namespace Garsaza.Core.Utilities.Interfaces;

public interface ISecureValueStorage : IKeyValueStore<string, string>
{
}
