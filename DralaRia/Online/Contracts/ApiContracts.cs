/*
 * Request and response bodies exchanged as JSON with the server, one class per body. The backend
 * client serializes them with camelCase property names, leaves out properties that are null, and
 * reads DateTime values as UTC. Because of those settings, each property name maps directly to a
 * JSON field. Session responses feed the client's token state, and save bodies carry versions back
 * and forth.
 */
using System;

namespace DralaRia.Online.Contracts
{
    // ------------------------------------------------------------------
    // ACCOUNT
    // ------------------------------------------------------------------
    public sealed class ParentRegisterRequest
    {
        public string Email { get; set; }
        public string Password { get; set; }

        /// <summary>고지한 개인정보 처리 안내 문서의 버전</summary>
        public string PrivacyNoticeVersion { get; set; }

        /// <summary>성인 보호자임을 확인했는지 여부</summary>
        public bool ConfirmsAdultGuardian { get; set; }
    }

    public sealed class ParentLoginRequest
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public sealed class TokenResponse
    {
        public string AccessToken { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    public sealed class ChildCreateRequest
    {
        public string Nickname { get; set; }
        public string AgeBand { get; set; }
    }

    public sealed class ChildProfileDto
    {
        public Guid Id { get; set; }
        public string Nickname { get; set; }
        public string AgeBand { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    // ------------------------------------------------------------------
    // GUEST & NAMES — 게스트 시작 / 캐릭터 이름 사전 확인
    // ------------------------------------------------------------------
    public sealed class GuestStartRequest
    {
        /// <summary>캐릭터 이름</summary>
        public string CharacterName { get; set; }
    }

    public sealed class NameCheckResponse
    {
        /// <summary>
        /// CheckNameAsync fills this from an unauthenticated GET on v1/names/available, with the
        /// name URL-escaped; a null name is sent as an empty string.
        /// </summary>
        public bool Available { get; set; }
    }

    /// <summary>GET /v1/me — 이 기기 가구의 프로필·상태(화면 표시용)</summary>
    public sealed class MeDto
    {
        public Guid ChildId { get; set; }
        public string Nickname { get; set; }
        public bool Guest { get; set; }
        public string PendingEmail { get; set; }
        public string AgeBand { get; set; }
    }

    /// <summary>보호자 계정 요청 — 이메일 + 나이 고지</summary>
    public sealed class AccountRequest
    {
        public string Email { get; set; }
        /// <summary>
        /// Only nulls are dropped during serialization, so false is still sent and the server
        /// always sees this flag.
        /// </summary>
        public bool Over14 { get; set; }
    }

    public sealed class AccountRequestResponse
    {
        public string SentTo { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    // ------------------------------------------------------------------
    // STATS — 통계용 설치 토큰(installToken)
    // ------------------------------------------------------------------
    public sealed class StatsInstallResponse
    {
        public string InstallToken { get; set; }
    }

    // ------------------------------------------------------------------
    // DEVICES
    // ------------------------------------------------------------------
    public sealed class LinkCodeResponse
    {
        public string Code { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    public sealed class DeviceLinkRequest
    {
        /// <summary>
        /// LinkAsync posts this code without a bearer token; on success the returned session is
        /// kept, as with guest start.
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// Returned by link, guest start and refresh. Keep copies the token, expiry, id and nickname
    /// into the client and replaces the stored refresh token with the one carried here.
    /// </summary>
    public sealed class DeviceSessionResponse
    {
        public Guid ChildId { get; set; }
        public string Nickname { get; set; }
        /// <summary>
        /// Sent as the Bearer header on authorized calls. A 401 forces one refresh and one retry of
        /// the request.
        /// </summary>
        public string AccessToken { get; set; }
        /// <summary>
        /// The client treats the token as stale 30 seconds early: for an expiry at T, calls after T
        /// minus 30 s refresh first, comparing against DateTime.UtcNow.
        /// </summary>
        public DateTime ExpiresAt { get; set; }

        /// <summary>리프레시 토큰 — 기기에 저장된다</summary>
        public string RefreshToken { get; set; }
    }

    public sealed class RefreshRequest
    {
        /// <summary>
        /// Used for both v1/device/refresh and v1/device/unlink. A 401 on refresh clears the stored
        /// token; unlink clears local storage before sending, so the device ends up unlinked
        /// locally even when offline.
        /// </summary>
        public string RefreshToken { get; set; }
    }

    // ------------------------------------------------------------------
    // SAVES — 클라우드 세이브
    // ------------------------------------------------------------------
    public sealed class CloudSaveDto
    {
        public long Version { get; set; }
        public string Data { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// BaseVersion should be the Version of the last CloudSaveDto that was applied. For example,
    /// after receiving Version 7 and editing, send BaseVersion 7.
    /// </summary>
    public sealed class CloudSaveWriteRequest
    {
        /// <summary>클라이언트가 마지막으로 받아 적용한 서버 버전</summary>
        public long BaseVersion { get; set; }

        public string Data { get; set; }
    }

    // ------------------------------------------------------------------
    // ENTITLEMENTS
    // ------------------------------------------------------------------
    public sealed class EntitlementsDto
    {
        public bool Subscribed { get; set; }
        /// <summary>
        /// Null means no subscription date; a missing field stays null on read.
        /// </summary>
        public DateTime? SubscribedUntil { get; set; }
        public int AiMinutesLeft { get; set; }
    }

    // ------------------------------------------------------------------
    // AI LIVE — AI 통화 세션
    // ------------------------------------------------------------------
    public sealed class LiveSessionRequest
    {
        /// <summary>클라이언트가 만든 WebRTC SDP 오퍼</summary>
        public string Sdp { get; set; }

        /// <summary>통화 상대 캐릭터의 ID</summary>
        public string CharacterId { get; set; }
    }

    /// <summary>
    /// Returned by StartLiveSessionAsync after it posts the client's SDP offer and character id;
    /// Sdp here holds the server's answer.
    /// </summary>
    public sealed class LiveSessionResponse
    {
        /// <summary>서버 쪽 세션 번호</summary>
        public string SessionId { get; set; }

        /// <summary>서버가 돌려준 SDP 앤서</summary>
        public string Sdp { get; set; }

        /// <summary>세션 상한(분)</summary>
        public int MaxMinutes { get; set; }
    }
}
