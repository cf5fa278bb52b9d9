using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DralaRia.Online.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DralaRia.Online
{
    /// <summary>서버 API 호출의 결과 래퍼 — 통신 실패를 예외 대신 상태 코드로 전한다.</summary>
    public readonly struct OnlineResult<T>
    {
        /// <summary>
        /// Error is set only for non-2xx responses whose body parsed as ApiError; offline results
        /// carry null for both Value and Error.
        /// </summary>
        public OnlineResult(T value, int status, ApiError error)
        {
            Value = value;
            Status = status;
            Error = error;
        }

        public T Value { get; }

        /// <summary>HTTP 상태 코드. 0이면 통신 자체가 실패(오프라인).</summary>
        public int Status { get; }

        public ApiError Error { get; }

        /// <summary>
        /// Status 0 (offline) is never Ok, and neither is a synthetic 401 for an unlinked device.
        /// </summary>
        public bool Ok => Status >= 200 && Status < 300;

        /// <summary>통신 실패 — 호출자는 로컬 저장으로 계속 가야 한다.</summary>
        public bool Offline => Status == 0;

        /// <summary>서버가 돌려준 오류 코드. 성공이거나 통신 실패면 null.</summary>
        public string ErrorCode => Error?.Code;
    }

    /// <summary>서버 API의 창구. 토큰 관리·401 재시도·오프라인 판정을 한곳에서 맡는다.</summary>
    public sealed class ZenvovanBackendClient
    {
        // camelCase 이름 규약 — DTO에 프로퍼티별 특성을 달지 않는다.
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        private readonly HttpClient _http;
        private readonly IDeviceTokenStore _store;
        private string _accessToken;
        private DateTime _accessExpires;
        /// <summary>
        /// Capacity one: at most one refresh runs at a time across all concurrent requests.
        /// </summary>
        private readonly SemaphoreSlim _refreshing = new SemaphoreSlim(1, 1);

        public ZenvovanBackendClient(HttpClient http, IDeviceTokenStore store)
        {
            _http = http ?? throw new ArgumentNullException(nameof(http));
            _store = store ?? throw new ArgumentNullException(nameof(store));
        }

        /// <summary>이 기기가 연결되어 있으면 true — 리프레시 토큰이 저장되어 있다.</summary>
        public bool IsLinked => !string.IsNullOrEmpty(_store.Load());

        /// <summary>연결/게스트 시작 후 채워진다. 미연결이면 둘 다 기본값.</summary>
        public Guid ChildId { get; private set; }
        public string Nickname { get; private set; }

        // ---------------------------------------------------------------
        // 기기 연결·게스트 시작
        // ---------------------------------------------------------------

        /// <summary>연결 코드로 기기를 연결 — 성공하면 토큰을 저장한다.</summary>
        public async Task<OnlineResult<DeviceSessionResponse>> LinkAsync(string code, CancellationToken ct = default)
        {
            var r = await SendAsync<DeviceSessionResponse>(HttpMethod.Post, "v1/device/link",
                new DeviceLinkRequest { Code = code }, authorized: false, ct).ConfigureAwait(false);
            if (r.Ok) Keep(r.Value);
            return r;
        }

        /// <summary>캐릭터 이름으로 게스트 시작 — 성공하면 토큰을 저장한다.</summary>
        public async Task<OnlineResult<DeviceSessionResponse>> StartGuestAsync(string characterName, CancellationToken ct = default)
        {
            var r = await SendAsync<DeviceSessionResponse>(HttpMethod.Post, "v1/guest",
                new GuestStartRequest { CharacterName = characterName }, authorized: false, ct).ConfigureAwait(false);
            if (r.Ok) Keep(r.Value);
            return r;
        }

        /// <summary>캐릭터 이름 사용 가능 여부 확인.</summary>
        public Task<OnlineResult<NameCheckResponse>> CheckNameAsync(string characterName, CancellationToken ct = default) =>
            SendAsync<NameCheckResponse>(HttpMethod.Get,
                "v1/names/available?name=" + Uri.EscapeDataString(characterName ?? string.Empty), null, authorized: false, ct);

        /// <summary>이 기기 가구의 프로필·상태 — GET /v1/me.</summary>
        public Task<OnlineResult<MeDto>> GetMeAsync(CancellationToken ct = default) =>
            SendAsync<MeDto>(HttpMethod.Get, "v1/me", null, authorized: true, ct);

        /// <summary>보호자 계정 요청(이메일+나이 고지).</summary>
        public Task<OnlineResult<AccountRequestResponse>> RequestAccountAsync(string email, bool over14, CancellationToken ct = default) =>
            SendAsync<AccountRequestResponse>(HttpMethod.Post, "v1/me/account",
                new AccountRequest { Email = email, Over14 = over14 }, authorized: true, ct);

        /// <summary>이 기기의 연결을 해제한다. 연결된 적이 없어도 안전하다.</summary>
        public async Task UnlinkAsync(CancellationToken ct = default)
        {
            // The stored token is read before clearing so the server can still be told; local
            // state is cleared first, so the device is unlinked locally even if the server call
            // fails or is offline.
            string refresh = _store.Load();
            _store.Clear();
            _accessToken = null;
            if (!string.IsNullOrEmpty(refresh))
                await SendAsync<object>(HttpMethod.Post, "v1/device/unlink",
                    new RefreshRequest { RefreshToken = refresh }, authorized: false, ct).ConfigureAwait(false);
        }

        /// <summary>클라우드 세이브를 받는다.</summary>
        public Task<OnlineResult<CloudSaveDto>> GetSaveAsync(CancellationToken ct = default) =>
            SendAsync<CloudSaveDto>(HttpMethod.Get, "v1/me/save", null, authorized: true, ct);

        /// <summary>클라우드 세이브 기록 — baseVersion은 마지막으로 받아 적용한 버전.</summary>
        public Task<OnlineResult<CloudSaveDto>> PutSaveAsync(long baseVersion, string data, CancellationToken ct = default) =>
            SendAsync<CloudSaveDto>(HttpMethod.Put, "v1/me/save",
                new CloudSaveWriteRequest { BaseVersion = baseVersion, Data = data }, authorized: true, ct);

        /// <summary>기능 이용 권한 조회 — GET /v1/me/entitlements.</summary>
        public Task<OnlineResult<EntitlementsDto>> GetEntitlementsAsync(CancellationToken ct = default) =>
            SendAsync<EntitlementsDto>(HttpMethod.Get, "v1/me/entitlements", null, authorized: true, ct);

        /// <summary>AI 통화 세션 시작 — 클라이언트 SDP 오퍼와 캐릭터 ID를 보내고 서버의 SDP 앤서를 받는다.</summary>
        public Task<OnlineResult<LiveSessionResponse>> StartLiveSessionAsync(string sdpOffer, string characterId, CancellationToken ct = default) =>
            SendAsync<LiveSessionResponse>(HttpMethod.Post, "v1/ai/live/sessions",
                new LiveSessionRequest { Sdp = sdpOffer, CharacterId = characterId }, authorized: true, ct);

        /// <summary>피드백 보고서를 보낸다. 보고서 조립은 호출자가 한다.</summary>
        public Task<OnlineResult<FeedbackStatusDto>> SendFeedbackAsync(FeedbackUploadRequest report, CancellationToken ct = default) =>
            SendAsync<FeedbackStatusDto>(HttpMethod.Post, "v1/feedback", report, authorized: true, ct);

        /// <summary>내가 보낸 보고서들의 처리 상태.</summary>
        public Task<OnlineResult<FeedbackListResponse>> GetMyFeedbackAsync(CancellationToken ct = default) =>
            SendAsync<FeedbackListResponse>(HttpMethod.Get, "v1/feedback/mine", null, authorized: true, ct);

        /// <summary>통계용 설치 토큰(installToken)을 새로 받는다.</summary>
        public Task<OnlineResult<StatsInstallResponse>> NewStatsInstallAsync(CancellationToken ct = default) =>
            SendAsync<StatsInstallResponse>(HttpMethod.Post, "v1/stats/install", null, authorized: false, ct);

        /// <summary>설치 토큰으로 미니게임 통계 스냅샷을 올린다. 통신 실패는 Status=0으로 돌려준다.</summary>
        public async Task<OnlineResult<object>> UploadMinigameStatsAsync(string installToken, string snapshotJson,
            CancellationToken ct = default)
        {
            try
            {
                // This call bypasses SendAsync: it uses the install token header instead of a
                // bearer token, so it works on unlinked devices and never triggers a refresh.
                using (var request = new HttpRequestMessage(HttpMethod.Put, "v1/stats/minigames"))
                {
                    // A null snapshot is sent as an empty JSON object rather than an empty body.
                    request.Content = new StringContent(snapshotJson ?? "{}", Encoding.UTF8, "application/json");
                    request.Headers.Add("X-Install-Token", installToken ?? string.Empty);
                    using (var response = await _http.SendAsync(request, ct).ConfigureAwait(false))
                    {
                        string text = response.Content != null
                            ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : null;
                        return new OnlineResult<object>(null, (int)response.StatusCode,
                            response.IsSuccessStatusCode ? null : TryError(text));
                    }
                }
            }
            catch (HttpRequestException)
            {
                return new OnlineResult<object>(null, 0, null);
            }
            catch (TaskCanceledException) when (!ct.IsCancellationRequested)
            {
                return new OnlineResult<object>(null, 0, null);
            }
        }

        /// <summary>설치 토큰으로 플레이 시간을 보낸다. 통신 실패는 Status=0으로 돌려준다.</summary>
        public async Task<OnlineResult<object>> PingStatsAsync(string installToken, string platform, string gameVersion,
            int minutes, CancellationToken ct = default)
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, "v1/stats/ping"))
                {
                    var body = new { platform, gameVersion, minutes };
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, Json), Encoding.UTF8, "application/json");
                    request.Headers.Add("X-Install-Token", installToken ?? string.Empty);
                    using (var response = await _http.SendAsync(request, ct).ConfigureAwait(false))
                    {
                        // The response body is not read here, so Error is always null even on
                        // failure.
                        return new OnlineResult<object>(null, (int)response.StatusCode, null);
                    }
                }
            }
            catch (HttpRequestException)
            {
                return new OnlineResult<object>(null, 0, null);
            }
            catch (TaskCanceledException) when (!ct.IsCancellationRequested)
            {
                return new OnlineResult<object>(null, 0, null);
            }
        }

        // ---------------------------------------------------------------
        // 요청 진입점 — 만료 30초 전이면 리프레시부터 한다.
        // ---------------------------------------------------------------
        private async Task<OnlineResult<T>> SendAsync<T>(HttpMethod method, string path, object body, bool authorized, CancellationToken ct)
        {
            // The up-front check runs only for authorized calls; returning 401 without a request
            // means no refresh token is stored, so callers see the same status as a server
            // rejection. A refresh that could not get through keeps the token and reads as
            // offline (0).
            if (authorized && !await EnsureAccessAsync(force: false, ct).ConfigureAwait(false))
                return new OnlineResult<T>(default, IsLinked ? 0 : 401, null); // 기기가 연결 해제됨

            var result = await RawAsync<T>(method, path, body, authorized, ct).ConfigureAwait(false);

            // 401이면 토큰을 강제로 갱신한 뒤 한 번 더 시도한다
            if (authorized && result.Status == 401 && await EnsureAccessAsync(force: true, ct).ConfigureAwait(false))
                result = await RawAsync<T>(method, path, body, true, ct).ConfigureAwait(false);

            return result;
        }

        /// <summary>HTTP 호출 하나 — 통신 실패는 Status=0으로 돌려준다.</summary>
        private async Task<OnlineResult<T>> RawAsync<T>(HttpMethod method, string path, object body, bool authorized, CancellationToken ct)
        {
            try
            {
                using (var request = new HttpRequestMessage(method, path))
                {
                    if (body != null)
                        request.Content = new StringContent(JsonConvert.SerializeObject(body, Json), Encoding.UTF8, "application/json");
                    if (authorized)
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

                    using (var response = await _http.SendAsync(request, ct).ConfigureAwait(false))
                    {
                        string text = response.Content != null
                            ? await response.Content.ReadAsStringAsync().ConfigureAwait(false)
                            : null;
                        int status = (int)response.StatusCode;

                        // A success with an empty body yields default(T), so Value can be null
                        // even when Ok is true.
                        return response.IsSuccessStatusCode
                            ? new OnlineResult<T>(string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, Json), status, null)
                            : new OnlineResult<T>(default, status, TryError(text));
                    }
                }
            }
            catch (HttpRequestException)
            {
                // Only transport failures become status 0; JSON errors from DeserializeObject on a
                // success body are not caught and propagate to the caller.
                return new OnlineResult<T>(default, 0, null); // 연결 없음 = 오프라인
            }
            catch (TaskCanceledException) when (!ct.IsCancellationRequested)
            {
                return new OnlineResult<T>(default, 0, null); // 타임아웃도 오프라인 취급
            }
        }

        // ---------------------------------------------------------------
        // 토큰
        // ---------------------------------------------------------------
        private async Task<bool> EnsureAccessAsync(bool force, CancellationToken ct)
        {
            // The 30-second margin treats a token expiring within half a minute as stale; with
            // ExpiresAt 12:00:00 UTC, a call at 11:59:31 refreshes first.
            if (!force && _accessToken != null && DateTime.UtcNow < _accessExpires.AddSeconds(-30))
                return true;

            // Waiting honours ct, so a cancelled caller throws OperationCanceledException here
            // instead of receiving a status.
            await _refreshing.WaitAsync(ct).ConfigureAwait(false); // 병렬 리프레시 폭주 방지
            try
            {
                // 기다리는 사이 다른 호출이 갱신했을 수 있다.
                if (!force && _accessToken != null && DateTime.UtcNow < _accessExpires.AddSeconds(-30))
                    return true;

                // The refresh request itself goes through RawAsync, not SendAsync, so a 401 from
                // refresh never re-enters this method.
                string refresh = _store.Load();
                if (string.IsNullOrEmpty(refresh))
                    return false;

                var result = await RawAsync<DeviceSessionResponse>(HttpMethod.Post, "v1/device/refresh",
                    new RefreshRequest { RefreshToken = refresh }, authorized: false, ct).ConfigureAwait(false);

                if (result.Ok)
                {
                    Keep(result.Value);
                    return true;
                }
                // Only a 401 discards the stored refresh token; offline (0) or server errors keep
                // it so a later call can try again.
                if (result.Status == 401)
                    _store.Clear(); // 리프레시 토큰이 거부됨 — 다시 연결해야 한다
                return false;
            }
            finally
            {
                _refreshing.Release();
            }
        }

        /// <summary>
        /// Every successful link, guest start or refresh overwrites the stored refresh token, so
        /// the token sent on the next refresh is always the latest one the server issued.
        /// </summary>
        private void Keep(DeviceSessionResponse session)
        {
            _accessToken = session.AccessToken;
            _accessExpires = session.ExpiresAt;
            ChildId = session.ChildId;
            Nickname = session.Nickname;
            _store.Save(session.RefreshToken); // 새 리프레시 토큰 저장
        }

        /// <summary>
        /// Error bodies that are not JSON, such as proxy HTML pages, give a null Error while Status
        /// still carries the HTTP code.
        /// </summary>
        private static ApiError TryError(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<ApiError>(text, Json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
