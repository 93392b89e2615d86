/*
 * When the hub reports a new room, fills the lobby's join panel with three things: the room code,
 * the address to enter it at, and a QR code of the join link drawn into a texture pixel by pixel.
 * The server settings build both the address and the link from this device's IPv4 address, which
 * NetworkAddress finds among the network interfaces. On edition builds, Awake also adds the
 * edition's name above the code once.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Net.Codecrete.QrCodeGenerator;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the host's room code and QR code — the
/// join information for everyone else in the room.
/// </summary>
public class RoomDisplay : MonoBehaviour
{
    [SerializeField] private HubClient hubClient;
    [SerializeField] private TMP_Text roomCodeText;
    [SerializeField] private UnityEngine.UI.RawImage qrImage;
    [SerializeField] private TMP_Text howToJoinText;

    private const int QuietZone = 4;     // QR minimum: 4 modules of white around the code

    private void Awake()
    {
        ShowEditionName();
    }

    /// <summary>The edition this lobby belongs to, above the code.</summary>
    private void ShowEditionName()
    {
        EditionSettings edition = SettingsFiles.Edition;
        if (edition.IsRegular) return;

        TMP_Text name = TvShapes.NewText("EditionText", roomCodeText.transform.parent, roomCodeText, 72,
            TvColours.AccentFill, TextAlignmentOptions.Bottom);
        name.text = edition.Name;
        RectTransform rect = name.rectTransform;
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0);
        rect.pivot = new Vector2(0.5f, 0);
        rect.anchoredPosition = new Vector2(0, 70);
        rect.sizeDelta = new Vector2(1000, 100);
    }

    private void OnEnable()
    {
        hubClient.RoomCreated += Show;
    }

    private void OnDisable()
    {
        hubClient.RoomCreated -= Show;
    }

    private void Show(string roomCode)
    {
        string joinLink = SettingsFiles.Server.JoinLink(roomCode, NetworkAddress);
        roomCodeText.text = roomCode;
        howToJoinText.text = $"Enter the code at <color={TvColours.Accent}>" +
            $"{SettingsFiles.Server.JoinAddress(NetworkAddress)}</color>, or scan the QR code to join the lobby";
        qrImage.texture = ToTexture(QrCode.EncodeText(joinLink, QrCode.Ecc.Medium));
        Debug.Log($"[Room] Join at {joinLink}");
    }

    /// <summary>The address the network hosts the game at: a connected interface's IPv4 address.</summary>
    public static string NetworkAddress()
    {
        // Only interfaces that are up and have an IPv4 gateway count. The first IPv4 unicast
        // address among them wins, and First throws when none has one.
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up
                     && n.GetIPProperties().GatewayAddresses
                         .Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork))
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .First(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
            .Address.ToString();
    }

    private static Texture2D ToTexture(QrCode qr)
    {
        // Pixels per side are the modules plus a quiet zone on both sides, so a 25-module code
        // becomes 33 pixels.
        int size = qr.Size + QuietZone * 2;
        var pixels = new Color32[size * size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                // Outside the symbol, GetModule returns false, so the shifted coordinates paint
                // the quiet zone white.
                bool dark = qr.GetModule(x - QuietZone, y - QuietZone);
                // Rows are written bottom-up, because a texture's first row is its bottom while
                // the QR code's row 0 is its top.
                pixels[(size - 1 - y) * size + x] = dark
                    ? new Color32(0, 0, 0, 255)
                    : new Color32(255, 255, 255, 255);
            }

        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
        // Point filtering keeps module edges sharp when the small texture is stretched over the
        // image.
        texture.filterMode = FilterMode.Point;
        texture.SetPixels32(pixels);
        texture.Apply();
        return texture;
    }
}
