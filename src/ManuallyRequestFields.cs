/// <summary>
/// The fields of a manually entered activation request, read like ManuallyActivationFields from a
/// settings file such as pagecontent/ManuallyRequests.xml.
/// </summary>
public class ManuallyRequestFields : ManuallyActivationFields
{
    public ManuallyRequestFields(string xmlPath, string language) : base(xmlPath, language)
    {
    }

    public ManuallyActivationField GetByName(string name)
    {
        return Get(name);
    }
}
