#!/usr/bin/env python3
"""Sign-in stand-in: a plain stand-in for the portal's sign-in (token request) of ObsaTra Desktop.

It answers POST <base>obsaTraConfiguration/token (form fields grant_type, username, password)
and always refuses: the login's offline rule stays in force. It prints the user name that
reached it. Any other path of the portal is not here (404).

Start: python3 stubs/anmeldung_stub.py [port]   (default 8765, on 127.0.0.1)
Point the program at it with the setting TALTANOR_API_BASEURL = http://127.0.0.1:<port>/ords/tenant/
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit


class Anmeldung(BaseHTTPRequestHandler):
    def antworten(self, status, inhalt):
        daten = json.dumps(inhalt).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(daten)))
        self.end_headers()
        self.wfile.write(daten)

    def do_POST(self):
        pfad = urlsplit(self.path).path
        laenge = int(self.headers.get("Content-Length") or 0)
        felder = parse_qs(self.rfile.read(laenge).decode("utf-8"), keep_blank_values=True)
        if not pfad.rstrip("/").endswith("obsaTraConfiguration/token"):
            return self.antworten(404, {"error": "not_found", "path": pfad})
        art = felder.get("grant_type", [""])[0]
        benutzer = felder.get("username", [""])[0]
        passwort = felder.get("password", [""])[0]
        print(f"token request: user '{benutzer}', password {'given' if passwort else 'empty'}, "
              f"grant_type '{art}' -> refused", flush=True)
        if art != "password":
            return self.antworten(400, {"error": "unsupported_grant_type",
                                        "error_description": f"grant_type '{art}' is not supported"})
        self.antworten(401, {"error": "invalid_grant",
                             "error_description": f"sign-in of '{benutzer}' refused by the stand-in"})

    def do_GET(self):
        self.antworten(404, {"error": "not_found", "path": urlsplit(self.path).path})

    def log_message(self, format, *args):
        print("%s %s" % (self.address_string(), format % args), flush=True)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    print(f"sign-in stand-in on http://127.0.0.1:{port}/ (always refuses)", flush=True)
    HTTPServer(("127.0.0.1", port), Anmeldung).serve_forever()
