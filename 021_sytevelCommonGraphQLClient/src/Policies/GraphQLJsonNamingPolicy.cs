/*
 * Renames .NET names with ToConstantCase; used for enum values sent to GraphQL.
 */
using sytevel.Common.Extensions;
using System.Text.Json;

namespace sytevel.Common.GraphQL.Client.Policies;

public sealed class GraphQLJsonNamingPolicy : JsonNamingPolicy
{
    public override string ConvertName(string name) => name.ToConstantCase();
}
