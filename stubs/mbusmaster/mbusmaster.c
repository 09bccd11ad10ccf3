/*
 * mbusmaster.c - stands in for the native mbusmaster.net library that the
 * ZenveTro.Modbus.Master P/Invoke wrapper (007_MbusMasterNET) calls.
 * Written for the Instrument Manager project; own code.
 *
 * It exports only the mbusMaster_* entry points the program reaches:
 * Modbus RTU over a serial device (termios) and Modbus TCP over a socket,
 * with function codes 3 (read holding registers), 16 (write multiple
 * registers) and 7 (read exception status). Results are the FTALK_* codes
 * of BusProtocolErrors.cs. Register references are 1-based, as in the
 * wrapper: reference N is PDU address N-1.
 *
 * Strings from the wrapper arrive as UTF-16 (CharSet.Unicode) and error
 * texts go back as UTF-16 (Marshal.PtrToStringUni).
 *
 * Build: gcc -shared -fPIC -O2 -o mbusmaster.net.dll mbusmaster.c
 */

#define _DEFAULT_SOURCE

#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>
#include <time.h>
#include <uchar.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

enum {
    FTALK_SUCCESS = 0,
    FTALK_ILLEGAL_ARGUMENT_ERROR = 1,
    FTALK_ILLEGAL_STATE_ERROR = 2,
    FTALK_EVALUATION_EXPIRED = 3,
    FTALK_IO_ERROR = 65,
    FTALK_OPEN_ERR = 66,
    FTALK_PORT_ALREADY_OPEN = 67,
    FTALK_TCPIP_CONNECT_ERR = 68,
    FTALK_CONNECTION_WAS_CLOSED = 69,
    FTALK_SOCKET_LIB_ERROR = 70,
    FTALK_PORT_ALREADY_BOUND = 71,
    FTALK_LISTEN_FAILED = 72,
    FTALK_FILEDES_EXCEEDED = 73,
    FTALK_PORT_NO_ACCESS = 74,
    FTALK_PORT_NOT_AVAIL = 75,
    FTALK_CHECKSUM_ERROR = 129,
    FTALK_INVALID_FRAME_ERROR = 130,
    FTALK_INVALID_REPLY_ERROR = 131,
    FTALK_REPLY_TIMEOUT_ERROR = 132,
    FTALK_SEND_TIMEOUT_ERROR = 133,
    FTALK_MBUS_EXCEPTION_RESPONSE = 160,
    FTALK_MBUS_ILLEGAL_FUNCTION_RESPONSE = 161,
    FTALK_MBUS_ILLEGAL_ESS_RESPONSE = 162,
    FTALK_MBUS_ILLEGAL_VALUE_RESPONSE = 163,
    FTALK_MBUS_SLAVE_FAILURE_RESPONSE = 164
};

enum { KIND_RTU, KIND_TCP };

#define MAX_PDU 253

typedef struct {
    int kind;
    int fd;                 /* serial device or socket; -1 when closed */
    int timeout_ms;
    int retry_cnt;
    int poll_delay_ms;
    unsigned short tcp_port;
    unsigned short trans_id;
    long gap_us;            /* RTU: 3.5 character times at the open baud rate */
    int64_t last_us;        /* end of the previous transaction */
    /* Word-order settings; recorded only, since no float or 32-bit
       register entry point is exported. */
    int swapped_floats;
    int big_endian_ints;
} mbus_t;

/* ---- time and I/O helpers ---- */

static int64_t now_us(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000000 + ts.tv_nsec / 1000;
}

static void sleep_us(int64_t us)
{
    struct timespec ts = { (time_t)(us / 1000000), (long)(us % 1000000) * 1000 };
    while (nanosleep(&ts, &ts) == -1 && errno == EINTR)
        ;
}

/* Waits until fd is ready for events or the deadline passes.
   Returns 1 when ready, 0 on time-out, -1 on error or hang-up. */
static int wait_fd(int fd, short events, int64_t deadline)
{
    for (;;) {
        int64_t left = deadline - now_us();
        if (left <= 0)
            return 0;
        struct pollfd p = { fd, events, 0 };
        int r = poll(&p, 1, (int)((left + 999) / 1000));
        if (r < 0) {
            if (errno == EINTR)
                continue;
            return -1;
        }
        if (r == 0)
            continue;       /* loop re-checks the deadline */
        if (p.revents & events)
            return 1;
        return -1;          /* POLLERR, POLLHUP, POLLNVAL */
    }
}

static int lost_link(const mbus_t *m)
{
    return m->kind == KIND_TCP ? FTALK_CONNECTION_WAS_CLOSED : FTALK_IO_ERROR;
}

static int send_all(mbus_t *m, const uint8_t *buf, size_t len, int64_t deadline)
{
    while (len > 0) {
        int w = wait_fd(m->fd, POLLOUT, deadline);
        if (w == 0)
            return FTALK_SEND_TIMEOUT_ERROR;
        if (w < 0)
            return lost_link(m);
        ssize_t n = m->kind == KIND_TCP ? send(m->fd, buf, len, MSG_NOSIGNAL)
                                        : write(m->fd, buf, len);
        if (n < 0) {
            if (errno == EINTR || errno == EAGAIN)
                continue;
            return lost_link(m);
        }
        buf += n;
        len -= (size_t)n;
    }
    return FTALK_SUCCESS;
}

static int recv_all(mbus_t *m, uint8_t *buf, size_t len, int64_t deadline)
{
    while (len > 0) {
        int w = wait_fd(m->fd, POLLIN, deadline);
        if (w == 0)
            return FTALK_REPLY_TIMEOUT_ERROR;
        if (w < 0)
            return lost_link(m);
        ssize_t n = read(m->fd, buf, len);
        if (n < 0 && (errno == EINTR || errno == EAGAIN))
            continue;
        if (n <= 0)
            return lost_link(m);
        buf += n;
        len -= (size_t)n;
    }
    return FTALK_SUCCESS;
}

/* ---- Modbus RTU ---- */

static uint16_t crc16(const uint8_t *p, size_t len)
{
    uint16_t crc = 0xFFFF;
    while (len--) {
        crc ^= *p++;
        for (int i = 0; i < 8; i++)
            crc = (crc & 1) ? (uint16_t)((crc >> 1) ^ 0xA001) : (uint16_t)(crc >> 1);
    }
    return crc;
}

/* One RTU request/reply. The reply PDU (function code onwards) goes to rsp. */
static int rtu_once(mbus_t *m, int slave, const uint8_t *pdu, int pdu_len,
                    uint8_t *rsp, int *rsp_len)
{
    uint8_t frame[MAX_PDU + 3];
    frame[0] = (uint8_t)slave;
    memcpy(frame + 1, pdu, (size_t)pdu_len);
    uint16_t crc = crc16(frame, (size_t)pdu_len + 1);
    frame[pdu_len + 1] = (uint8_t)(crc & 0xFF);
    frame[pdu_len + 2] = (uint8_t)(crc >> 8);

    tcflush(m->fd, TCIFLUSH);   /* drop anything left from an earlier reply */
    int64_t deadline = now_us() + (int64_t)m->timeout_ms * 1000;
    int rc = send_all(m, frame, (size_t)pdu_len + 3, deadline);
    if (rc != FTALK_SUCCESS)
        return rc;
    if (slave == 0) {           /* broadcast: no reply */
        *rsp_len = 0;
        return FTALK_SUCCESS;
    }

    /* Every reply handled here is at least 5 bytes; the first three tell the length. */
    rc = recv_all(m, frame, 3, deadline);
    if (rc != FTALK_SUCCESS)
        return rc;
    int fc = frame[1], total;
    if (fc & 0x80)
        total = 5;
    else if (fc == 3)
        total = 5 + frame[2];
    else if (fc == 16)
        total = 8;
    else if (fc == 7)
        total = 5;
    else
        return FTALK_INVALID_FRAME_ERROR;
    if (total > (int)sizeof frame)
        return FTALK_INVALID_FRAME_ERROR;
    rc = recv_all(m, frame + 3, (size_t)total - 3, deadline);
    if (rc != FTALK_SUCCESS)
        return rc;

    crc = crc16(frame, (size_t)total - 2);
    if (frame[total - 2] != (crc & 0xFF) || frame[total - 1] != (crc >> 8))
        return FTALK_CHECKSUM_ERROR;
    if (frame[0] != slave)
        return FTALK_INVALID_REPLY_ERROR;
    *rsp_len = total - 3;
    memcpy(rsp, frame + 1, (size_t)*rsp_len);
    return FTALK_SUCCESS;
}

/* ---- Modbus TCP ---- */

static int tcp_once(mbus_t *m, int slave, const uint8_t *pdu, int pdu_len,
                    uint8_t *rsp, int *rsp_len)
{
    uint8_t adu[MAX_PDU + 7];
    unsigned short tid = ++m->trans_id;
    adu[0] = (uint8_t)(tid >> 8);
    adu[1] = (uint8_t)tid;
    adu[2] = 0;
    adu[3] = 0;
    adu[4] = (uint8_t)((pdu_len + 1) >> 8);
    adu[5] = (uint8_t)(pdu_len + 1);
    adu[6] = (uint8_t)slave;
    memcpy(adu + 7, pdu, (size_t)pdu_len);

    int64_t deadline = now_us() + (int64_t)m->timeout_ms * 1000;
    int rc = send_all(m, adu, (size_t)pdu_len + 7, deadline);
    if (rc != FTALK_SUCCESS)
        return rc;

    for (;;) {
        rc = recv_all(m, adu, 7, deadline);
        if (rc != FTALK_SUCCESS)
            return rc;
        int len = (adu[4] << 8) | adu[5];
        if (adu[2] != 0 || adu[3] != 0 || len < 2 || len > MAX_PDU + 1)
            return FTALK_INVALID_FRAME_ERROR;
        rc = recv_all(m, adu + 7, (size_t)len - 1, deadline);
        if (rc != FTALK_SUCCESS)
            return rc;
        if (((adu[0] << 8) | adu[1]) != tid)
            continue;           /* late reply to an earlier, timed-out request */
        if (adu[6] != slave)
            return FTALK_INVALID_REPLY_ERROR;
        *rsp_len = len - 1;
        memcpy(rsp, adu + 7, (size_t)*rsp_len);
        return FTALK_SUCCESS;
    }
}

/* ---- transactions ---- */

static void close_link(mbus_t *m)
{
    if (m->fd >= 0) {
        close(m->fd);
        m->fd = -1;
    }
}

/* Sends a request PDU and gets the reply PDU, honouring the poll delay and
   the retry count, and turning an exception reply into its FTALK_* code. */
static int transact(mbus_t *m, int slave, const uint8_t *pdu, int pdu_len,
                    uint8_t *rsp, int *rsp_len)
{
    int rc = FTALK_ILLEGAL_STATE_ERROR;
    for (int attempt = 0; attempt <= m->retry_cnt; attempt++) {
        if (m->fd < 0)
            return FTALK_ILLEGAL_STATE_ERROR;

        int64_t gap = (int64_t)m->poll_delay_ms * 1000;
        if (gap < m->gap_us)
            gap = m->gap_us;
        int64_t wait = m->last_us + gap - now_us();
        if (wait > 0)
            sleep_us(wait);

        rc = m->kind == KIND_TCP ? tcp_once(m, slave, pdu, pdu_len, rsp, rsp_len)
                                 : rtu_once(m, slave, pdu, pdu_len, rsp, rsp_len);
        m->last_us = now_us();

        if (rc == FTALK_REPLY_TIMEOUT_ERROR ||
            (m->kind == KIND_RTU && (rc == FTALK_CHECKSUM_ERROR || rc == FTALK_INVALID_FRAME_ERROR)))
            continue;           /* worth sending again */
        break;
    }

    /* A lost link, or a TCP stream out of step, leaves the port closed so
       that isOpen() tells the caller to open it again. */
    if (rc == FTALK_CONNECTION_WAS_CLOSED || rc == FTALK_IO_ERROR ||
        (m->kind == KIND_TCP && rc == FTALK_INVALID_FRAME_ERROR))
        close_link(m);
    if (rc != FTALK_SUCCESS || *rsp_len == 0)
        return rc;

    if (rsp[0] == (pdu[0] | 0x80)) {
        if (*rsp_len < 2)
            return FTALK_INVALID_REPLY_ERROR;
        switch (rsp[1]) {
        case 1: return FTALK_MBUS_ILLEGAL_FUNCTION_RESPONSE;
        case 2: return FTALK_MBUS_ILLEGAL_ESS_RESPONSE;
        case 3: return FTALK_MBUS_ILLEGAL_VALUE_RESPONSE;
        case 4: return FTALK_MBUS_SLAVE_FAILURE_RESPONSE;
        default: return FTALK_MBUS_EXCEPTION_RESPONSE;
        }
    }
    if (rsp[0] != pdu[0])
        return FTALK_INVALID_REPLY_ERROR;
    return FTALK_SUCCESS;
}

static int check_slave(const mbus_t *m, int slave, int broadcast_ok)
{
    if (slave < 0 || slave > 255)
        return 0;
    if (slave == 0 && m->kind == KIND_RTU && !broadcast_ok)
        return 0;
    return 1;
}

/* ---- UTF-16 strings from the wrapper ---- */

static char *utf16_to_utf8(const char16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *o = out;
    if (!out)
        return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *o++ = (char)c;
        } else if (c < 0x800) {
            *o++ = (char)(0xC0 | (c >> 6));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *o++ = (char)(0xE0 | (c >> 12));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else {
            *o++ = (char)(0xF0 | (c >> 18));
            *o++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *o = '\0';
    return out;
}

/* ---- protocol objects ---- */

static mbus_t *create(int kind)
{
    mbus_t *m = calloc(1, sizeof *m);
    if (!m)
        return NULL;
    m->kind = kind;
    m->fd = -1;
    m->timeout_ms = 1000;
    m->tcp_port = 502;
    return m;
}

EXPORT mbus_t *mbusMaster_createRtuProtocol(void) { return create(KIND_RTU); }
EXPORT mbus_t *mbusMaster_createTcpProtocol(void) { return create(KIND_TCP); }

EXPORT void mbusMaster_closeProtocol(mbus_t *m)
{
    if (m)
        close_link(m);
}

EXPORT void mbusMaster_destroyProtocol(mbus_t *m)
{
    if (m) {
        close_link(m);
        free(m);
    }
}

EXPORT int mbusMaster_isOpen(mbus_t *m)
{
    return m && m->fd >= 0;
}

/* ---- settings (the wrapper's constructor calls these before it has a
   handle, so a null handle is answered, not dereferenced) ---- */

static int set_value(mbus_t *m, int *field, int value, int lo, int hi)
{
    if (!m || value < lo || value > hi)
        return FTALK_ILLEGAL_ARGUMENT_ERROR;
    if (m->fd >= 0)
        return FTALK_ILLEGAL_STATE_ERROR;
    *field = value;
    return FTALK_SUCCESS;
}

EXPORT int mbusMaster_setTimeout(mbus_t *m, int ms)
{
    return set_value(m, m ? &m->timeout_ms : NULL, ms, 1, 100000);
}

EXPORT int mbusMaster_getTimeout(mbus_t *m) { return m ? m->timeout_ms : 0; }

EXPORT int mbusMaster_setRetryCnt(mbus_t *m, int cnt)
{
    return set_value(m, m ? &m->retry_cnt : NULL, cnt, 0, 10);
}

EXPORT int mbusMaster_getRetryCnt(mbus_t *m) { return m ? m->retry_cnt : 0; }

EXPORT int mbusMaster_setPollDelay(mbus_t *m, int ms)
{
    return set_value(m, m ? &m->poll_delay_ms : NULL, ms, 0, 100000);
}

EXPORT int mbusMaster_setTcpPort(mbus_t *m, short port)
{
    if (!m)
        return FTALK_ILLEGAL_ARGUMENT_ERROR;
    if (m->fd >= 0)
        return FTALK_ILLEGAL_STATE_ERROR;
    m->tcp_port = (unsigned short)port;
    return FTALK_SUCCESS;
}

EXPORT short mbusMaster_getTcpPort(mbus_t *m) { return m ? (short)m->tcp_port : 0; }

EXPORT void mbusMaster_configureSwappedFloats(mbus_t *m) { if (m) m->swapped_floats = 1; }
EXPORT void mbusMaster_configureIeeeFloats(mbus_t *m) { if (m) m->swapped_floats = 0; }
EXPORT void mbusMaster_configureLittleEndianInts(mbus_t *m) { if (m) m->big_endian_ints = 0; }

/* ---- opening ---- */

static speed_t baud_constant(int baud)
{
    switch (baud) {
    case 300: return B300;
    case 600: return B600;
    case 1200: return B1200;
    case 2400: return B2400;
    case 4800: return B4800;
    case 9600: return B9600;
    case 19200: return B19200;
    case 38400: return B38400;
    case 57600: return B57600;
    case 115200: return B115200;
    case 230400: return B230400;
    case 460800: return B460800;
    case 921600: return B921600;
    default: return B0;
    }
}

/* A pseudo-terminal (such as one end of a socat pair) has no parity or
   character size: the kernel drops those bits and glibc then fails
   tcsetattr with EINVAL, so they are left out there. */
static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) &&
           major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

EXPORT int mbusMaster_openSerialProtocol(mbus_t *m, const char16_t *port, int baud,
                                         int data_bits, int stop_bits, int parity)
{
    speed_t speed = baud_constant(baud);
    if (!m || m->kind != KIND_RTU || !port || speed == B0 ||
        (data_bits != 7 && data_bits != 8) || (stop_bits != 1 && stop_bits != 2) ||
        parity < 0 || parity > 2)
        return FTALK_ILLEGAL_ARGUMENT_ERROR;
    if (m->fd >= 0)
        return FTALK_PORT_ALREADY_OPEN;

    char *path = utf16_to_utf8(port);
    if (!path)
        return FTALK_OPEN_ERR;
    int fd = open(path, O_RDWR | O_NOCTTY | O_NONBLOCK);
    free(path);
    if (fd < 0) {
        switch (errno) {
        case ENOENT: case ENODEV: case ENXIO: return FTALK_PORT_NOT_AVAIL;
        case EACCES: case EPERM: case EBUSY: return FTALK_PORT_NO_ACCESS;
        case EMFILE: case ENFILE: return FTALK_FILEDES_EXCEEDED;
        default: return FTALK_OPEN_ERR;
        }
    }

    struct termios tio;
    if (tcgetattr(fd, &tio) != 0) {
        close(fd);
        return FTALK_OPEN_ERR;
    }
    int pty = is_pty(fd);
    cfmakeraw(&tio);
    tio.c_cflag &= ~(CSIZE | CSTOPB | PARENB | PARODD | CRTSCTS);
    tio.c_cflag |= CLOCAL | CREAD | (data_bits == 7 && !pty ? CS7 : CS8);
    if (stop_bits == 2)
        tio.c_cflag |= CSTOPB;
    if (parity != 0 && !pty)
        tio.c_cflag |= PARENB | (parity == 1 ? PARODD : 0);
    tio.c_cc[VMIN] = 0;
    tio.c_cc[VTIME] = 0;
    cfsetispeed(&tio, speed);
    cfsetospeed(&tio, speed);
    if (tcsetattr(fd, TCSANOW, &tio) != 0) {
        close(fd);
        return FTALK_OPEN_ERR;
    }
    tcflush(fd, TCIOFLUSH);

    m->fd = fd;
    /* 3.5 characters of 11 bits, fixed at 1.75 ms above 19200 baud */
    m->gap_us = baud > 19200 ? 1750 : 38500000L / baud;
    m->last_us = 0;
    return FTALK_SUCCESS;
}

EXPORT int mbusMaster_openTcpProtocol(mbus_t *m, const char16_t *host_name)
{
    if (!m || m->kind != KIND_TCP || !host_name)
        return FTALK_ILLEGAL_ARGUMENT_ERROR;
    if (m->fd >= 0)
        return FTALK_PORT_ALREADY_OPEN;

    char *host = utf16_to_utf8(host_name);
    if (!host)
        return FTALK_OPEN_ERR;
    char service[8];
    snprintf(service, sizeof service, "%u", m->tcp_port);
    struct addrinfo hints = { 0 }, *list = NULL;
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    int gai = getaddrinfo(host, service, &hints, &list);
    free(host);
    if (gai != 0)
        return FTALK_TCPIP_CONNECT_ERR;

    int rc = FTALK_TCPIP_CONNECT_ERR;
    int64_t deadline = now_us() + (int64_t)m->timeout_ms * 1000;
    for (struct addrinfo *a = list; a; a = a->ai_next) {
        int fd = socket(a->ai_family, a->ai_socktype | SOCK_NONBLOCK | SOCK_CLOEXEC,
                        a->ai_protocol);
        if (fd < 0) {
            rc = (errno == EMFILE || errno == ENFILE) ? FTALK_FILEDES_EXCEEDED
                                                      : FTALK_SOCKET_LIB_ERROR;
            continue;
        }
        int err = 0;
        socklen_t len = sizeof err;
        if (connect(fd, a->ai_addr, a->ai_addrlen) != 0 &&
            (errno != EINPROGRESS || wait_fd(fd, POLLOUT, deadline) != 1 ||
             getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &len) != 0 || err != 0)) {
            close(fd);
            rc = FTALK_TCPIP_CONNECT_ERR;
            continue;
        }
        int one = 1;
        setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
        m->fd = fd;
        m->gap_us = 0;
        m->last_us = 0;
        rc = FTALK_SUCCESS;
        break;
    }
    freeaddrinfo(list);
    return rc;
}

/* ---- Modbus functions ---- */

EXPORT int mbusMaster_readMultipleRegisters(mbus_t *m, int slave, int start_ref,
                                            int16_t *regs, int cnt)
{
    if (!m || !regs || !check_slave(m, slave, 0) || cnt < 1 || cnt > 125 ||
        start_ref < 1 || start_ref - 1 + cnt > 0x10000)
        return FTALK_ILLEGAL_ARGUMENT_ERROR;

    int addr = start_ref - 1;
    uint8_t pdu[5] = { 3, (uint8_t)(addr >> 8), (uint8_t)addr, 0, (uint8_t)cnt };
    uint8_t rsp[MAX_PDU];
    int rsp_len = 0;
    int rc = transact(m, slave, pdu, sizeof pdu, rsp, &rsp_len);
    if (rc != FTALK_SUCCESS)
        return rc;
    if (rsp_len != 2 + 2 * cnt || rsp[1] != 2 * cnt)
        return FTALK_INVALID_REPLY_ERROR;
    for (int i = 0; i < cnt; i++)
        regs[i] = (int16_t)((rsp[2 + 2 * i] << 8) | rsp[3 + 2 * i]);
    return FTALK_SUCCESS;
}

EXPORT int mbusMaster_writeMultipleRegisters(mbus_t *m, int slave, int start_ref,
                                             const int16_t *regs, int cnt)
{
    if (!m || !regs || !check_slave(m, slave, 1) || cnt < 1 || cnt > 123 ||
        start_ref < 1 || start_ref - 1 + cnt > 0x10000)
        return FTALK_ILLEGAL_ARGUMENT_ERROR;

    int addr = start_ref - 1;
    uint8_t pdu[6 + 2 * 123] = { 16, (uint8_t)(addr >> 8), (uint8_t)addr,
                                 0, (uint8_t)cnt, (uint8_t)(2 * cnt) };
    for (int i = 0; i < cnt; i++) {
        pdu[6 + 2 * i] = (uint8_t)((uint16_t)regs[i] >> 8);
        pdu[7 + 2 * i] = (uint8_t)regs[i];
    }
    uint8_t rsp[MAX_PDU];
    int rsp_len = 0;
    int rc = transact(m, slave, pdu, 6 + 2 * cnt, rsp, &rsp_len);
    if (rc != FTALK_SUCCESS || rsp_len == 0)        /* rsp_len 0: RTU broadcast */
        return rc;
    if (rsp_len != 5 || memcmp(rsp + 1, pdu + 1, 4) != 0)
        return FTALK_INVALID_REPLY_ERROR;
    return FTALK_SUCCESS;
}

EXPORT int mbusMaster_readExceptionStatus(mbus_t *m, int slave, uint8_t *status)
{
    if (!m || !status || !check_slave(m, slave, 0))
        return FTALK_ILLEGAL_ARGUMENT_ERROR;

    uint8_t pdu[1] = { 7 };
    uint8_t rsp[MAX_PDU];
    int rsp_len = 0;
    int rc = transact(m, slave, pdu, sizeof pdu, rsp, &rsp_len);
    if (rc != FTALK_SUCCESS)
        return rc;
    if (rsp_len != 2)
        return FTALK_INVALID_REPLY_ERROR;
    *status = rsp[1];
    return FTALK_SUCCESS;
}

/* ---- error texts ---- */

EXPORT const char16_t *mbusMaster_getErrorText(int code)
{
    switch (code) {
    case FTALK_SUCCESS: return u"No error";
    case FTALK_ILLEGAL_ARGUMENT_ERROR: return u"Illegal argument error";
    case FTALK_ILLEGAL_STATE_ERROR: return u"Illegal state error (protocol not open, or already open)";
    case FTALK_EVALUATION_EXPIRED: return u"Evaluation expired";
    case FTALK_IO_ERROR: return u"I/O error";
    case FTALK_OPEN_ERR: return u"Port or socket open error";
    case FTALK_PORT_ALREADY_OPEN: return u"Port or socket is already open";
    case FTALK_TCPIP_CONNECT_ERR: return u"TCP/IP connection error";
    case FTALK_CONNECTION_WAS_CLOSED: return u"Remote peer closed the connection";
    case FTALK_SOCKET_LIB_ERROR: return u"Socket library error";
    case FTALK_PORT_ALREADY_BOUND: return u"TCP port already bound";
    case FTALK_LISTEN_FAILED: return u"Listen failed";
    case FTALK_FILEDES_EXCEEDED: return u"File descriptors exceeded";
    case FTALK_PORT_NO_ACCESS: return u"No permission to access the port";
    case FTALK_PORT_NOT_AVAIL: return u"Port not available";
    case FTALK_CHECKSUM_ERROR: return u"Checksum error";
    case FTALK_INVALID_FRAME_ERROR: return u"Invalid frame error";
    case FTALK_INVALID_REPLY_ERROR: return u"Invalid reply error";
    case FTALK_REPLY_TIMEOUT_ERROR: return u"Reply time-out";
    case FTALK_SEND_TIMEOUT_ERROR: return u"Send time-out";
    case FTALK_MBUS_EXCEPTION_RESPONSE: return u"Modbus exception response";
    case FTALK_MBUS_ILLEGAL_FUNCTION_RESPONSE: return u"Illegal function exception response";
    case FTALK_MBUS_ILLEGAL_ESS_RESPONSE: return u"Illegal data address exception response";
    case FTALK_MBUS_ILLEGAL_VALUE_RESPONSE: return u"Illegal data value exception response";
    case FTALK_MBUS_SLAVE_FAILURE_RESPONSE: return u"Slave device failure exception response";
    default: return u"Unknown error";
    }
}
