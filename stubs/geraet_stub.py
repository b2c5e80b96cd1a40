#!/usr/bin/env python3
"""Device stand-in (Geräte-Stand-in): a plain dispensing unit for the program's by-IP jobs.

It answers the device's HTTP interface on port 80 (/config/1.0/... and /download/...) and the UDP
"Version" search on port 62529. It keeps every file it is sent in its folder and answers from
that folder: module databases (upload/db), update and firmware files, key values, upload reports.
Module id, name and roles come from the databases it holds (ConfigGlobal's Eeprom keys, the
module file's Module table); before the first upload from the start options. Into a ConfigGlobal
it is sent it writes its own address and serial number, as a unit does (Eeprom:<module>:IF0Address,
SSA:<module>:serial), so a file downloaded from it names the unit it came from. Its own system files
(journals, billings, credits) are made at the first start, and each job it carries out is written
into its SystemJournal. A token in a URL is taken as given; nothing is decoded.

Start (as root, for port 80):  python3 stubs/geraet_stub.py --ordner /tmp/geraet
Every request is logged on stdout, one line each.
"""
import argparse, hashlib, json, os, re, secrets, socket, sqlite3, threading, time, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote

SYSTEMDATEIEN = ["Billings.sqlite", "Credits_DB.sqlite", "SystemJournal.sqlite",
                 "TransactionJournal.sqlite", "TapJournal.sqlite"]
SKRIPTE = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "002_ObsaTraModel",
                       "Scripts", "DB", "Create", "66_0_0")
ROLLEN = {"Standalone": 0, "Master": 1, "Slave": 2}
sperre = threading.Lock()


def log(text):
    print(time.strftime("%H:%M:%S ") + text, flush=True)


def neue_systemdatei(pfad):
    """An empty system file: the schema script of the same name where there is one."""
    skript = os.path.join(A.skripte, os.path.basename(pfad).replace(".sqlite", ".sql"))
    with sqlite3.connect(pfad) as db:
        if os.path.exists(skript):
            db.executescript(open(skript, encoding="utf-8").read())
        else:
            db.execute("CREATE TABLE IF NOT EXISTS Journal (zeit INTEGER, ereignis TEXT)")


def journal(ereignis, wert=""):
    """Writes a job the unit carried out into its SystemJournal (table Log)."""
    try:
        with sperre, sqlite3.connect(os.path.join(A.ordner, "SystemJournal.sqlite")) as db:
            db.execute("INSERT INTO Log (MODULEID, EVENTTIME, EVENTVALUE1, EVENTVALUE2) VALUES (?, ?, ?, ?)",
                       (modulinfo()["ModuleID"], int(time.time()), ereignis, wert))
    except sqlite3.Error as fehler:
        log("SystemJournal: " + str(fehler))


def datei_fuer_modul(nr):
    return {0: "ConfigGlobal.sqlite", 33: "ConfigImages.sqlite", 999: "ConfigImages.sqlite"}.get(
        nr, "ConfigModule.%d.sqlite" % nr)


def abfrage(datei, sql, *werte):
    pfad = os.path.join(A.ordner, datei)
    if not os.path.exists(pfad):
        return []
    try:
        with sqlite3.connect("file:%s?mode=ro" % pfad, uri=True) as db:
            return db.execute(sql, werte).fetchall()
    except sqlite3.Error:
        return []


def modulinfo():
    """Module id, name and roles from the databases held, else from the start options."""
    nummern = sorted(int(m.group(1)) for f in os.listdir(A.ordner)
                     if (m := re.fullmatch(r"ConfigModule\.(\d+)\.sqlite", f)))
    nr = nummern[0] if nummern else A.modul
    eeprom = dict(abfrage("ConfigGlobal.sqlite", "SELECT key, value FROM KeyValueStore WHERE key LIKE ?",
                          "Eeprom:%d:%%" % nr))
    name = abfrage("ConfigModule.%d.sqlite" % nr, "SELECT name FROM Module")
    zahl = lambda k, d: int(eeprom[k]) if eeprom.get(k, "").lstrip("-").isdigit() else d
    return {"Version": A.version, "MAC": A.mac, "ModuleID": nr,
            "ModuleName": name[0][0] if name and name[0][0] else A.name,
            "InterconnectionStatus": ROLLEN.get(eeprom.get("Eeprom:%d:ConnectionMode" % nr), 0),
            "ConfigMaster": zahl("Eeprom:%d:ConfigMaster" % nr, nr),
            "Datamaster": zahl("Eeprom:%d:DataMaster" % nr, nr)}


def geraetewerte_eintragen(pfad):
    """As a unit does, writes its own network settings and serial number into the ConfigGlobal it
    is sent (KeyValueStore: Eeprom:<module>:..., SSA:<module>:serial, SSA:master:serial)."""
    nr = modulinfo()["ModuleID"]
    werte = [("Eeprom:%d:IF0Address" % nr, A.ip), ("Eeprom:%d:IF0Netmask" % nr, A.maske),
             ("SSA:%d:serial" % nr, A.serie), ("SSA:master:serial", A.serie)]
    try:
        with sperre, sqlite3.connect(pfad) as db:
            db.executemany("INSERT OR REPLACE INTO KeyValueStore (key, value) VALUES (?, ?)", werte)
            db.execute("INSERT OR IGNORE INTO KeyValueStore (key, value) VALUES (?, 'Standalone')",
                       ("Eeprom:%d:ConnectionMode" % nr,))
    except sqlite3.Error as fehler:
        log("ConfigGlobal: " + str(fehler))


def sicherer_name(name):
    return name if name and os.path.basename(name) == name and name not in (".", "..") else None


class Geraet(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def antwort(self, status, inhalt=b"", art="text/plain", info=""):
        if isinstance(inhalt, str):
            inhalt = inhalt.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", art)
        self.send_header("Content-Length", str(len(inhalt)))
        self.end_headers()
        self.wfile.write(inhalt)
        log("%s %s -> %d %s" % (self.command, self.path, status, info))

    def koerper(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def ablegen(self, unterordner, name, daten):
        ziel = os.path.join(A.ordner, unterordner, name)
        os.makedirs(os.path.dirname(ziel), exist_ok=True)
        with sperre, open(ziel + ".tmp", "wb") as f:
            f.write(daten)
        os.replace(ziel + ".tmp", ziel)
        return ziel

    def do_GET(self):
        self.bearbeiten()

    def do_PUT(self):
        self.bearbeiten()

    def do_POST(self):
        self.bearbeiten()

    def bearbeiten(self):
        t = [unquote(x) for x in self.path.split("?")[0].split("/") if x]
        c, r = self.command, t[2:]
        if t[:1] == ["download"] and len(t) in (3, 4) and (len(t) == 3 or t[2] == "default"):
            return self.herunterladen(t[-1], len(t) == 4)
        if t[:2] != ["config", "1.0"] or not r:
            return self.antwort(404, "unknown path")
        if c == "GET" and r in (["gettoken"], ["gettokensecure"]):
            return self.antwort(200, json.dumps({"Token": secrets.token_hex(16), "Expiration": A.token_zeit}),
                                "application/json")
        if c == "GET" and r in (["version"], ["versiondetailed"]):
            return self.antwort(200, A.version)
        if c == "GET" and r == ["moduleinfo"]:
            return self.antwort(200, json.dumps(modulinfo()), "application/json")
        if c == "GET" and r == ["serial"]:
            return self.antwort(200, A.serie)
        if c == "GET" and r == ["hw_platform"]:
            return self.antwort(200, A.hw)
        if c == "GET" and len(r) == 2 and r[0] == "GetDbHash" and r[1].isdigit():
            pfad = os.path.join(A.ordner, datei_fuer_modul(int(r[1])))
            if not os.path.exists(pfad):
                return self.antwort(200, "-1", info="(none)")
            with sperre:
                wert = hashlib.sha1(open(pfad, "rb").read()).hexdigest()
            return self.antwort(200, wert, info=os.path.basename(pfad))
        if c == "PUT" and len(r) == 4 and r[:2] in (["upload", "db"], ["upload", "update"]) and sicherer_name(r[3]):
            daten = self.koerper()
            ziel = self.ablegen("" if r[1] == "db" else "update", r[3], daten)
            if r[1] == "db" and r[3] == "ConfigGlobal.sqlite":
                geraetewerte_eintragen(ziel)
            journal("upload " + r[1], r[3])
            return self.antwort(200, "%s %d bytes stored" % (r[3], len(daten)), info="%s %d bytes" % (r[3], len(daten)))
        if c == "PUT" and len(r) == 2 and r[0] == "firmwareupdate":
            m = re.search(r'filename="?([^";]+)', self.headers.get("Content-Disposition", ""))
            name, daten = sicherer_name(m.group(1) if m else ""), self.koerper()
            if not name:
                return self.antwort(400, "no file name")
            self.ablegen("firmware", name, daten)
            journal("firmwareupdate", name)
            return self.antwort(200, "%s %d bytes stored" % (name, len(daten)), info=name)
        if len(r) == 2 and c == "POST" and r[1] == "taltanorNotifyConfigUpload":
            bericht = self.koerper()
            self.ablegen("berichte", time.strftime("%Y%m%d-%H%M%S-") + secrets.token_hex(2) + ".json", bericht)
            journal("config upload report", bericht.decode("utf-8", "replace"))
            return self.antwort(200, "report kept", info=bericht.decode("utf-8", "replace")[:120])
        if len(r) == 2 and c == "GET" and r[1] in ("forcereboot", "reboot", "restart"):
            journal(r[1])
            return self.antwort(200, r[1] + " of module %d" % modulinfo()["ModuleID"], info=r[1])
        if len(r) == 2 and c == "GET" and r[1] == "autoupdatenow":
            ordner = os.path.join(A.ordner, "update")
            dateien = sorted(os.listdir(ordner)) if os.path.isdir(ordner) else []
            if not dateien:
                return self.antwort(404, "no update file")
            journal("autoupdatenow", ", ".join(dateien))
            return self.antwort(200, "installing " + ", ".join(dateien))
        if len(r) == 3 and r[1] == "keyvalue" and sicherer_name(r[2]) and c in ("GET", "POST"):
            if c == "POST":
                self.ablegen("keyvalue", r[2], self.koerper())
                return self.antwort(200, "kept", info=r[2])
            pfad = os.path.join(A.ordner, "keyvalue", r[2])
            if not os.path.exists(pfad):
                return self.antwort(404, "no such key", info=r[2])
            return self.antwort(200, open(pfad, "rb").read(), "application/json", r[2])
        return self.antwort(404, "unknown path")

    def herunterladen(self, name, standard):
        if not sicherer_name(name):
            return self.antwort(404, "no such file")
        if standard:
            # The fresh version of a system file: an empty one, made now.
            if name not in SYSTEMDATEIEN:
                return self.antwort(404, "no default for " + name)
            pfad = os.path.join(A.ordner, "default", name)
            os.makedirs(os.path.dirname(pfad), exist_ok=True)
            if os.path.exists(pfad):
                os.remove(pfad)
            neue_systemdatei(pfad)
        else:
            pfad = os.path.join(A.ordner, name)
        if not os.path.isfile(pfad):
            return self.antwort(404, "no such file", info=name)
        with sperre:
            daten = open(pfad, "rb").read()
        self.antwort(200, daten, "application/octet-stream", "%s %d bytes" % (name, len(daten)))


def udp_suche():
    """Answers the "Version" broadcast with the lines that the program's search reads."""
    s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    s.bind(("0.0.0.0", A.udp))
    while True:
        daten, absender = s.recvfrom(1024)
        if daten.strip() != b"Version":
            continue
        m = modulinfo()
        zeilen = ["ObsaTra Vers " + m["Version"], A.ip + "/" + A.maske, "MAC=" + m["MAC"],
                  "ModuleID=%d" % m["ModuleID"], "InterconnectionStatus=%d" % m["InterconnectionStatus"],
                  "ConfigMaster=%d" % m["ConfigMaster"], "Datamaster=%d" % m["Datamaster"],
                  "ModuleName=" + m["ModuleName"]]
        s.sendto("\n".join(zeilen).encode("ascii", "replace"), absender)
        log("UDP Version from %s:%d -> %s module %d" % (absender[0], absender[1], A.ip, m["ModuleID"]))


if __name__ == "__main__":
    p = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    p.add_argument("--ordner", default="geraet_daten", help="folder of the files it holds")
    p.add_argument("--ip", default="127.0.0.1", help="address it reports in the UDP answer")
    p.add_argument("--maske", default="255.0.0.0")
    p.add_argument("--bind", default="127.0.0.1", help="address of the HTTP server")
    p.add_argument("--port", type=int, default=80)
    p.add_argument("--udp", type=int, default=62529)
    p.add_argument("--version", default="66.0.0", help="firmware version of the unit")
    p.add_argument("--modul", type=int, default=1, help="module id before a database is held")
    p.add_argument("--name", default="Stand-in", help="module name before a database is held")
    p.add_argument("--serie", default="", help="serial number (default: from the MAC)")
    p.add_argument("--hw", default="SSA21U", help="hardware platform")
    p.add_argument("--token-zeit", type=int, default=600, help="seconds a token is valid")
    p.add_argument("--skripte", default=SKRIPTE, help="schema scripts of the system files")
    A = p.parse_args()
    A.mac = ":".join("%02X" % ((uuid.getnode() >> s) & 0xFF) for s in range(40, -1, -8))
    A.serie = A.serie or "SN" + A.mac.replace(":", "")
    os.makedirs(A.ordner, exist_ok=True)
    for datei in SYSTEMDATEIEN:
        if not os.path.exists(os.path.join(A.ordner, datei)):
            neue_systemdatei(os.path.join(A.ordner, datei))
    threading.Thread(target=udp_suche, daemon=True).start()
    server = ThreadingHTTPServer((A.bind, A.port), Geraet)
    log("device stand-in: http://%s:%d/config/1.0/, UDP %d, folder %s, version %s" % (
        A.bind, A.port, A.udp, os.path.abspath(A.ordner), A.version))
    server.serve_forever()
