// Stand-in for the host SDK's environment categories: the two that the add-in registers under.
using System;

namespace SolidEdgeSDK
{
    public static class EnvironmentCategories
    {
        public static readonly Guid Application = new Guid("bcd49fde-3551-4257-a22c-8c1def4b5e54");
        public static readonly Guid AllDocumentEnvrionments = new Guid("cc62a355-9bfb-4eb1-812e-e86bad5c46c0");
    }
}
