/*
 * Identifies web service endpoints by purpose rather than by literal URL: login, profile,
 * reference data, visits, pictures, settings, system and localization.
 */
namespace LeadershipOIApp
{
    public enum PELSARAWebServicesUrl
    {
        LOGIN,
        UPDATEPROFILE,
        GET_LINES_OF_BUSINESS,
        GET_COUNTRIES,
        GET_REGIONS,
        GET_SITETYPES,
        GET_VISITS,
        SUBMIT_VISIT,
        UPDATE_VISIT,
        SHARE_VISIT,
        PICTURES,
        SETTINGS,
        SYSTEM,
        GET_LANGUAGES,
        GET_LOCALIZED_STRINGS,
        SET_USER_LANGUAGE
    }
}
