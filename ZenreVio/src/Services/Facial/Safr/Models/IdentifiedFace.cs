/*
 * Data shapes for the face-recognition service's JSON, read and written with Newtonsoft.Json by
 * SafrApi. IdentifiedFaceResponse wraps the faces found in a submitted photo, PeopleResponse wraps
 * person records looked up by external id, and UpdatePersonRequest is the body sent when setting a
 * person's details. Most properties bind by name, and only hyphenated landmark keys and a few
 * renamed fields carry explicit JsonProperty names. IdentifiedFace and UpdatePersonRequest meet at
 * the ExternalId string, which packs an organization number and a contact number as "org_contact".
 * UpdatePersonRequest builds that string and IdentifiedFace splits it back apart.
 */
using System;
using System.Collections.Generic;

namespace ZenreVio.Services.Facial.Safr.Models
{
    /// <summary>
    /// Top-level body of a photo submission. SafrApi reads IdentifiedFaces[0], with its NewId and
    /// PersonId, to decide the outcome of registration and face updates.
    /// </summary>
    public class IdentifiedFaceResponse
    {
        public List<IdentifiedFace> IdentifiedFaces { get; set; }
        public bool AccountUpdated { get; set; }
        public long DetectionTime { get; set; }
    }

    /// <summary>
    /// One face found in the submitted photo, carrying the matched person's fields together with
    /// detection measurements. Properties the JSON omits keep their defaults: null for strings,
    /// lists and nested objects, and 0 or false for numbers and flags.
    /// </summary>
    public class IdentifiedFace
    {
        public string PersonId { get; set; }
        public bool NewId { get; set; }
        public string ExternalId { get; set; }
        public string RootPersonId { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public bool GenderEstimated { get; set; }
        public double Age { get; set; }
        public string DateOfBirth { get; set; }
        public bool DateOfBirthEstimated { get; set; }
        public string DateOfBirthAccuracy { get; set; }
        public double Sentiment { get; set; }
        public bool Smile { get; set; }
        public List<string> Groups { get; set; }
        public List<string> Tags { get; set; }
        public bool Ignore { get; set; }
        public string IdClass { get; set; }
        public string MergedWith { get; set; }
        public string MediaId { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double RelativeWidth { get; set; }
        public double RelativeHeight { get; set; }
        public long RootPersonAddDate { get; set; }
        public long ExpDate { get; set; }
        public long Occurrence { get; set; }
        public long LastOccurrenceDate { get; set; }
        public double SimilarityScore { get; set; }
        public Attributes Attributes { get; set; }
        public List<SimilarFace> Similar { get; set; }

        /// <summary>
        /// Parses the text before the first underscore as an integer, so "42_1007" yields 42. A
        /// null, blank or underscore-free ExternalId gives 0, and so does a non-numeric or
        /// out-of-range prefix. A 0 result therefore can't be told apart from a stored zero.
        /// </summary>
        public int OrganizationSys
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ExternalId) || ExternalId.IndexOf("_") == -1)
                {
                    return 0;
                }
                if (!int.TryParse(ExternalId.Substring(0, ExternalId.IndexOf("_")), out int organizationSys))
                {
                    return 0; 
                }
                return organizationSys;
            }
        }

        /// <summary>
        /// Parses everything after the first underscore, so "42_1007" yields 1007. For "42_10_7"
        /// the tail "10_7" fails to parse and gives 0. An empty or underscore-free ExternalId, or a
        /// number too large for an int, also gives 0.
        /// </summary>
        public int ContactSys
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ExternalId) || ExternalId.IndexOf("_") == -1)
                {
                    return 0;
                }
                if (!int.TryParse(ExternalId.Substring(ExternalId.IndexOf("_") + 1), out int contactSys))
                {
                    return 0;
                }
                return contactSys;
            }
        }
    }

    /// <summary>
    /// Detection details nested under an identified face: age and gender estimates, face size,
    /// landmarks, quality scores, mask, pose and liveness readings. Each nested object stays null
    /// when its key is absent from the JSON.
    /// </summary>
    public class Attributes
    {
        public string Provider { get; set; }
        public AgeAttribute Age { get; set; }
        public GenderAttribute Gender { get; set; }
        public Dimension Dimension { get; set; }
        public Landmarks Landmarks { get; set; }
        public double Confidence { get; set; }
        public int DetectionVersion { get; set; }
        public double CenterPoseQuality { get; set; }
        public double SharpnessQuality { get; set; }
        public double ContrastQuality { get; set; }
        public double Occlusion { get; set; }
        public bool Mask { get; set; }
        public double MaskConfidence { get; set; }
        public string MaskModel { get; set; }
        public bool ProfilePose { get; set; }
        public double ProfilePoseConfidence { get; set; }
        public bool FaceConfirmed { get; set; }
        public Liveness Liveness { get; set; }
    }

    public class AgeAttribute
    {
        public double Age { get; set; }
        public double Confidence { get; set; }
    }

    public class GenderAttribute
    {
        public string Gender { get; set; }
        public double Confidence { get; set; }
    }

    public class Dimension
    {
        public double Height { get; set; }
        public double Width { get; set; }
    }

    public class Liveness
    {
        public bool LivenessConfirmed { get; set; }
        public double Confidence { get; set; }
    }

    /// <summary>
    /// The service names these keys with hyphens, which can't match C# property names. Each
    /// property therefore carries its JSON key explicitly, and without these attributes the
    /// landmarks would stay null.
    /// </summary>
    public class Landmarks
    {
        [Newtonsoft.Json.JsonProperty("right-eye-center")]
        public Landmark RightEyeCenter { get; set; }
        [Newtonsoft.Json.JsonProperty("nose-tip")]
        public Landmark NoseTip { get; set; }
        [Newtonsoft.Json.JsonProperty("left-eye-center")]
        public Landmark LeftEyeCenter { get; set; }
        [Newtonsoft.Json.JsonProperty("right-mouth-corner")]
        public Landmark RightMouthCorner { get; set; }
        [Newtonsoft.Json.JsonProperty("left-mouth-corner")]
        public Landmark LeftMouthCorner { get; set; }
    }

    public class Landmark
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// A candidate person listed under IdentifiedFace.Similar, with its own SimilarityScore and a
    /// smaller attribute set than Attributes.
    /// </summary>
    public class SimilarFace
    {
        public string PersonId { get; set; }
        public string ExternalId { get; set; }
        public string UnmergedImageURI { get; set; }
        public string Name { get; set; }
        public string ValidationPhone { get; set; }
        public string ValidationEmail { get; set; }
        public string HomeLocation { get; set; }
        public string IdClass { get; set; }
        public bool Ignore { get; set; }
        public string Moniker { get; set; }
        public string Company { get; set; }
        public List<string> Tags { get; set; }
        public string Gender { get; set; }
        public string PersonType { get; set; }
        public double Age { get; set; }
        public double Sentiment { get; set; }
        public bool Smile { get; set; }
        public long Occurrence { get; set; }
        public long LastOccurrenceDate { get; set; }
        public string MergedWith { get; set; }
        public double SimilarityScore { get; set; }
        public bool HasMergedPeople { get; set; }
        public SimilarFaceAttributes Attributes { get; set; }
    }

    public class SimilarFaceAttributes
    {
        public double CenterPoseQuality { get; set; }
        public double SharpnessQuality { get; set; }
        public double ContrastQuality { get; set; }
        public double ProfilePoseConfidence { get; set; }
        public bool ProfilePose { get; set; }
        public double Occlusion { get; set; }
        public bool Mask { get; set; }
        public bool FaceConfirmed { get; set; }
    }

    /// <summary>
    /// Body of the external-id lookup. SafrApi returns null when People is empty and throws when it
    /// holds more than one entry.
    /// </summary>
    public class PeopleResponse
    {
        public List<Person> People { get; set; }
    }

    /// <summary>
    /// Full person record. Some fields share names with IdentifiedFace but differ in type:
    /// DateOfBirth is a long here and a string there, and SimilarityScore is an int here and a
    /// double there. Values can't be copied field for field between the two classes.
    /// </summary>
    public class Person
    {
        public string ImageURI { get; set; }
        public string UnmergedImageURI { get; set; }
        public string PersonId { get; set; }
        public string ExternalId { get; set; }
        public string RootPersonId { get; set; }
        public string IdClass { get; set; }
        public string ValidationPhone { get; set; }
        public string ValidationEmail { get; set; }
        public string HomeLocation { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Moniker { get; set; }
        public string Company { get; set; }
        public List<string> Groups { get; set; }
        public List<string> Tags { get; set; }
        public bool Ignore { get; set; }
        public string Gender { get; set; }
        public bool GenderEstimated { get; set; }
        public string PersonType { get; set; }
        public double Age { get; set; }
        public long DateOfBirth { get; set; }
        public bool DateOfBirthEstimated { get; set; }
        public string DateOfBirthAccuracy { get; set; }
        public int Occurrence { get; set; }
        public long LastOccurrenceDate { get; set; }
        public long RootPersonAddDate { get; set; }
        public long ExpDate { get; set; }
        public long AddDate { get; set; }
        public long ModDate { get; set; }
        public string AddedByUserId { get; set; }
        public string ModifiedByUserId { get; set; }
        public string AddedAtSite { get; set; }
        public string ModifiedAtSite { get; set; }
        public string AddedAtSource { get; set; }
        public string ModifiedAtSource { get; set; }
        public string MergedWith { get; set; }
        public bool HasMergedPeople { get; set; }
        public int SimilarityScore { get; set; }
        public double Sentiment { get; set; }
        public bool HasInvalidSignature { get; set; }
        /// <summary>
        /// Nullable, so a missing or null "hasFaceId" key stays distinguishable from an explicit
        /// false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hasFaceId")]
        public bool? HasFaceIdInternal { get; set; }
        /// <summary>
        /// An absent or null hasFaceId counts as true, and only an explicit false makes this false.
        /// </summary>
        public bool HasFaceId => HasFaceIdInternal ?? true;
        public string InviteAccountRole { get; set; }
        public string AccessCardId { get; set; }
        public string AccessFacilityId { get; set; }
        public string AccessCardFormat { get; set; }
        public string AccessOrigin { get; set; }
        public long AccessOriginModDate { get; set; }
        public long AccessOriginSyncDate { get; set; }
        public string AccessClearance { get; set; }
        public int AccessClearanceLevel { get; set; }
        public int AccessActivatedUntil { get; set; }
        public string Notes { get; set; }
        public long NotesLastModDate { get; set; }
        public string NotesLastModifiedBy { get; set; }
        public bool HasNotes { get; set; }
        public List<Doc> Docs { get; set; }
        public bool HasDocs { get; set; }
        public string MobileCredentialId { get; set; }
        public string MobileCredentialFormat { get; set; }
        public string MobileCredentialInviteId { get; set; }
        public string MobileCredentialInviteURL { get; set; }
        public long MobileCredentialInviteDate { get; set; }
        public long MobileCredentialInviteExpDate { get; set; }
        public string MobileCredentialInviteByUserId { get; set; }
        public string MobileCredentialInviteResponse { get; set; }
        public long MobileCredentialInviteRespDate { get; set; }
    }

    public class Doc
    {
        public string DocId { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public long AddDate { get; set; }
        public string AddedBy { get; set; }
    }
    /// <summary>
    /// Request body for a person update. SafrApi serializes it with camel-case names, so FirstName
    /// goes out as firstName and ContactSys as contactSys. The explicit names below are already in
    /// that casing.
    /// </summary>
    public class UpdatePersonRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int ContactSys { get; set; }
        public int OrganizationSys { get ; set; }

        [Newtonsoft.Json.JsonProperty("externalId")]
        public string ExternalId
        {
            get
            {
                // Built from the two numbers: OrganizationSys 42 and ContactSys 1007 give
                // "42_1007", and leaving both unset gives "0_0". There is no setter, so the value
                // is written during serialization but can't be assigned.
                return string.Format("{0}_{1}", OrganizationSys, ContactSys);
            }
        }

        /// <summary>
        /// Email and Phone are sent under validationEmail and validationPhone, the same keys Person
        /// and SimilarFace read back.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("validationEmail")]
        public string Email { get; set; }

        [Newtonsoft.Json.JsonProperty("validationPhone")]
        public string Phone { get; set; }
    }
}
