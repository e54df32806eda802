/*
 * Folder kinds (folder, case, block, none) with fixed integer values.
 */
namespace Converter;

public enum FolderType
{
	FT_FOLDER = 0,
	FT_CASE = 1,
	FT_BLOCK = 2,
	FT_NULL = 3
}
