namespace CoreUtil
{
	// The part's files import CoreUtil but use nothing from it; this empty class gives the
	// namespace a place.
	internal static class CoreUtilNamespace
	{
	}
}
