/// <summary>
/// Key-to-string lookup shared by the assembly-backed and file-backed resource managers.
/// </summary>
internal interface IResMan{
	string GetString( string key );
}
