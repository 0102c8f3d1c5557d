/*
 * Pairs an organization id with its name; private setters leave the constructor as the only place
 * either is assigned.
 */
namespace CYMENIA.Cloud
{
    public class OrganizationModel
    {
        public OrganizationModel(string organizationId, string name)
        {
            OrganizationId = organizationId;
            Name = name;
        }

        public string OrganizationId { get; private set; }

        public string Name { get; private set; }
    }
}
