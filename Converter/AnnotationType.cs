/*
 * Names the two annotation shapes the converter handles: polygon and circle.
 */
namespace Converter;

public enum AnnotationType
{
	POLYGON, CIRCLE
}
