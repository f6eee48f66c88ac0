#!/usr/bin/env python3
"""Stand-in for the program's SMTP server (Office 365 submission on port 587); not the real one.

Speaks EHLO/HELO, STARTTLS (with --cert/--key), AUTH LOGIN and PLAIN (any credentials are
accepted), MAIL FROM, RCPT TO, DATA, RSET, NOOP and QUIT, and writes each message, as the raw
RFC 822 text received (attachments included), to OUTDIR as <time>-<n>.eml.
Usage: smtp.py --dir OUTDIR [--port N] [--cert CERT.pem --key KEY.pem]
       (0 = a free port; prints the port first; stubs/smtp-cert makes a certificate Mono trusts)
"""
import argparse, base64, binascii, itertools, os, socketserver, ssl, threading, time

COUNTER, LOCK = itertools.count(1), threading.Lock()


class Handler(socketserver.BaseRequestHandler):
    def setup(self):
        self.sock, self.tls = self.request, False
        self.rfile = self.sock.makefile("rb")

    def send(self, line):
        self.sock.sendall(line.encode("ascii") + b"\r\n")

    def read(self):
        line = self.rfile.readline(1 << 20)
        if not line:
            raise EOFError
        return line.rstrip(b"\r\n")

    def handle(self):
        self.send("220 localhost ESMTP stand-in ready")
        sender, rcpts = None, []
        try:
            while True:
                line = self.read().decode("utf-8", "replace")
                verb, _, arg = line.partition(" ")
                verb = verb.upper()
                if verb == "EHLO":
                    sender, rcpts = None, []
                    ext = ["localhost", "8BITMIME", "AUTH LOGIN PLAIN"]
                    if self.server.ctx and not self.tls:
                        ext.append("STARTTLS")
                    for i, e in enumerate(ext):
                        self.send(("250 " if i == len(ext) - 1 else "250-") + e)
                elif verb == "HELO":
                    sender, rcpts = None, []
                    self.send("250 localhost")
                elif verb == "STARTTLS" and self.server.ctx and not self.tls:
                    self.send("220 2.0.0 Ready to start TLS")
                    self.sock = self.server.ctx.wrap_socket(self.sock, server_side=True)
                    self.rfile, self.tls, sender, rcpts = self.sock.makefile("rb"), True, None, []
                elif verb == "AUTH":
                    self.auth(arg.split())
                elif verb == "MAIL" and arg.upper().startswith("FROM:"):
                    sender, rcpts = arg[5:].strip(), []
                    self.send("250 2.1.0 Sender OK")
                elif verb == "RCPT" and arg.upper().startswith("TO:"):
                    if sender is None:
                        self.send("503 5.5.1 MAIL first")
                        continue
                    rcpts.append(arg[3:].strip())
                    self.send("250 2.1.5 Recipient OK")
                elif verb == "DATA":
                    if not rcpts:
                        self.send("503 5.5.1 RCPT first")
                        continue
                    self.send("354 Start mail input; end with <CRLF>.<CRLF>")
                    lines = []
                    while True:
                        raw = self.read()
                        if raw == b".":
                            break
                        lines.append(raw[1:] if raw.startswith(b".") else raw)
                    self.send("250 2.0.0 OK queued as " + self.save(b"\r\n".join(lines) + b"\r\n"))
                    sender, rcpts = None, []
                elif verb == "RSET":
                    sender, rcpts = None, []
                    self.send("250 2.0.0 OK")
                elif verb == "NOOP":
                    self.send("250 2.0.0 OK")
                elif verb == "QUIT":
                    self.send("221 2.0.0 Bye")
                    return
                else:
                    self.send("502 5.5.2 Command not recognized")
        except (EOFError, OSError, ssl.SSLError):
            pass

    def auth(self, args):
        mech = args[0].upper() if args else ""
        if mech not in ("LOGIN", "PLAIN"):
            return self.send("504 5.7.4 Unrecognized authentication type")
        answers = args[1:]
        prompts = ["VXNlcm5hbWU6", "UGFzc3dvcmQ6"] if mech == "LOGIN" else [""]
        for prompt in prompts[len(answers):]:
            self.send("334 " + prompt)
            answers.append(self.read().decode("ascii", "replace"))
        try:
            for a in answers:
                if a == "*":
                    return self.send("501 5.7.0 Authentication canceled")
                base64.b64decode(a, validate=True)
        except binascii.Error:
            return self.send("501 5.5.2 Cannot decode response")
        self.send("235 2.7.0 Authentication successful")

    def save(self, data):
        with LOCK:
            name = "%s-%04d" % (time.strftime("%Y%m%d-%H%M%S"), next(COUNTER))
        path = os.path.join(self.server.outdir, name + ".eml")
        with open(path + ".tmp", "wb") as f:
            f.write(data)
        os.replace(path + ".tmp", path)
        return name


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = allow_reuse_address = True


if __name__ == "__main__":
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=0)
    ap.add_argument("--dir", required=True)
    ap.add_argument("--cert")
    ap.add_argument("--key")
    a = ap.parse_args()
    os.makedirs(a.dir, exist_ok=True)
    srv = Server(("127.0.0.1", a.port), Handler)
    srv.outdir, srv.ctx = a.dir, None
    if a.cert:
        srv.ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        srv.ctx.load_cert_chain(a.cert, a.key)
        # Mono's SmtpClient asks for SslProtocols.Default (TLS 1.0), which OpenSSL 3 allows only
        # at security level 0.
        srv.ctx.minimum_version = ssl.TLSVersion.MINIMUM_SUPPORTED
        srv.ctx.set_ciphers("DEFAULT:@SECLEVEL=0")
    print(srv.server_address[1], flush=True)
    srv.serve_forever()
