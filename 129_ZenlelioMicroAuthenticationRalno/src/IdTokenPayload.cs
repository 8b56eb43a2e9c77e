/*
 * Maps the decoded JSON payload of an ID token for Newtonsoft.Json. The top-level class binds
 * standard OpenID Connect claims by their short JSON names, and nested classes bind
 * provider-specific claim objects for the user, contact data, organisation, application and
 * agreements. Deserializing the payload into IdTokenPayload fills each nested object from its
 * matching claim key. Any property whose claim is absent stays null. Parts with no fixed shape are
 * held as raw JObject, JArray or JToken values, and unmapped claims land in AdditionalData.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenlelio.Micro.Authentication.RalnoNia;

public class IdTokenPayload
{
  [JsonProperty("sub")]
  public string Subject { get; set; }
  [JsonProperty("email")]
  public string Email { get; set; }
  /// <summary>
  /// The time claims are nullable, so a token without them yields null rather than 0. Under JWT
  /// they hold seconds since the Unix epoch, not DateTime values.
  /// </summary>
  [JsonProperty("exp")]
  public long? ExpirationTime { get; set; }
  [JsonProperty("nbf")]
  public long? NotBefore { get; set; }
  [JsonProperty("ver")]
  public string Version { get; set; }
  [JsonProperty("iss")]
  public string Issuer { get; set; }
  [JsonProperty("aud")]
  public string Audience { get; set; }
  [JsonProperty("acr")]
  public string AuthenticationContextClassReference { get; set; }
  [JsonProperty("nonce")]
  public string Nonce { get; set; }
  [JsonProperty("iat")]
  public long? IssuedAt { get; set; }
  [JsonProperty("auth_time")]
  public long? AuthenticationTime { get; set; }
  [JsonProperty("oid")]
  public string ObjectId { get; set; }
  /// <summary>
  /// Each nested object is keyed by the claim name itself. A missing claim leaves the property
  /// null, so callers must null-check it before reading its fields.
  /// </summary>
  [JsonProperty("RalnoNiaBase")]
  public RalnoNiaBase RalnoNiaBase { get; set; }
  [JsonProperty("RalnoNiaContact")]
  public RalnoNiaContact RalnoNiaContact { get; set; }
  [JsonProperty("RalnoNiaOrganisation")]
  public RalnoNiaOrganisation RalnoNiaOrganisation { get; set; }
  [JsonProperty("RalnoNiaApplication")]
  public RalnoNiaApplication RalnoNiaApplication { get; set; }
  /// <summary>
  /// Kept as an untyped JObject so that any set of custom keys survives without a matching class.
  /// </summary>
  [JsonProperty("RalnoNiaCustomFields")]
  public JObject RalnoNiaCustomFields { get; set; }
  [JsonProperty("RalnoNiaAgreements")]
  public RalnoNiaAgreements RalnoNiaAgreements { get; set; }
  [JsonProperty("getMoreClaims")]
  public string GetMoreClaims { get; set; }
  [JsonProperty("amr")]
  public string AuthenticationMethodsReference { get; set; }
  [JsonProperty("at_hash")]
  public string AccessTokenHash { get; set; }
  /// <summary>
  /// Newtonsoft collects every payload key not bound by a JsonProperty into this dictionary on
  /// read. It writes them back as top-level keys on write, so unknown claims are not dropped.
  /// </summary>
  [JsonExtensionData]
  public IDictionary<string, JToken> AdditionalData { get; set; }
}

public class RalnoNiaAgreements
{
  [JsonProperty("agreements")]
  public JArray Agreements { get; set; }
}

public class RalnoNiaApplication
{
  [JsonProperty("clientAppId")]
  public int? ClientAppId { get; set; }
  [JsonProperty("applicationDomainId")]
  public int? ApplicationDomainId { get; set; }
  [JsonProperty("termsAndConditionsId")]
  public int? TermsAndConditionsId { get; set; }
  [JsonProperty("acceptanceOfTermsAndConditionsId")]
  public int? AcceptanceOfTermsAndConditionsId { get; set; }
  [JsonProperty("directAccess")]
  public bool? DirectAccess { get; set; }
  [JsonProperty("invitationId")]
  public int? InvitationId { get; set; }
}

public class RalnoNiaBase
{
  [JsonProperty("accountId")]
  public int? AccountId { get; set; }
  [JsonProperty("firstName")]
  public string FirstName { get; set; }
  [JsonProperty("middleName")]
  public string MiddleName { get; set; }
  [JsonProperty("lastName")]
  public string LastName { get; set; }
  [JsonProperty("displayName")]
  public string DisplayName { get; set; }
  /// <summary>
  /// The key is "eMail", which is separate from the top-level "email" claim; both can be present
  /// and are read independently.
  /// </summary>
  [JsonProperty("eMail")]
  public string Email { get; set; }
  [JsonProperty("authenticationPhoneNumber")]
  public string AuthenticationPhoneNumber { get; set; }
  /// <summary>
  /// Newtonsoft converts a date string here into a DateTime, and a value it cannot parse as a date
  /// makes deserialization throw.
  /// </summary>
  [JsonProperty("lastChange")]
  public DateTime? LastChange { get; set; }
  [JsonProperty("identityProvider")]
  public int? IdentityProvider { get; set; }
  [JsonProperty("jobTitle")]
  public string JobTitle { get; set; }
  [JsonProperty("department")]
  public string Department { get; set; }
  [JsonProperty("salutation")]
  public string Salutation { get; set; }
  [JsonProperty("language")]
  public string Language { get; set; }
  /// <summary>
  /// Left as a string, so no date parsing or format check happens on read.
  /// </summary>
  [JsonProperty("dateOfBirth")]
  public string DateOfBirth { get; set; }
}

public class RalnoNiaContact
{
  [JsonProperty("street")]
  public string Street { get; set; }
  [JsonProperty("houseNumber")]
  public string HouseNumber { get; set; }
  [JsonProperty("zip")]
  public string Zip { get; set; }
  [JsonProperty("city")]
  public string City { get; set; }
  [JsonProperty("country")]
  public string Country { get; set; }
  [JsonProperty("cellPhone")]
  public string CellPhone { get; set; }
  [JsonProperty("phone")]
  public string Phone { get; set; }
  [JsonProperty("fax")]
  public string Fax { get; set; }
}

public class RalnoNiaOrganisation
{
  [JsonProperty("organisationId")]
  public int? OrganisationId { get; set; }
  [JsonProperty("name")]
  public string Name { get; set; }
  [JsonProperty("street")]
  public string Street { get; set; }
  [JsonProperty("houseNumber")]
  public string HouseNumber { get; set; }
  [JsonProperty("city")]
  public string City { get; set; }
  [JsonProperty("zip")]
  public string Zip { get; set; }
  [JsonProperty("country")]
  public string Country { get; set; }
  /// <summary>
  /// These three are raw JTokens, so the claim may be a string, number, object or null without
  /// failing deserialization. Callers must convert them themselves.
  /// </summary>
  [JsonProperty("zenlelioCustomerNo")]
  public JToken ZenlelioCustomerNo { get; set; }
  [JsonProperty("zenlelioSecondaryReference")]
  public JToken ZenlelioSecondaryReference { get; set; }
  [JsonProperty("zenlelio3rdPartySystem")]
  public JToken ZenlelioThirdPartySystem { get; set; }

  [JsonProperty("lastChange")]
  public DateTime? LastChange { get; set; }
  [JsonProperty("federalState")]
  public string FederalState { get; set; }
  [JsonProperty("group")]
  public bool? Group { get; set; }
  [JsonProperty("parentOrganisationId")]
  public int? ParentOrganisationId { get; set; }
  [JsonProperty("organisationVerification")]
  public int? OrganisationVerification { get; set; }
}
