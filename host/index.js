// The host's part: starts the zone service through edge-js with the settings file given (host/config.json
// by default), and stops it on SIGINT or SIGTERM. Paths in the settings are relative to that file.
const path = require('path');
const edge = require('edge-js');

const settingsFile = path.resolve(process.argv[2] || path.join(__dirname, 'config.json'));
const settings = require(settingsFile);
const resolve = (group, key) => {
    if (settings[group] && settings[group][key]) {
        settings[group][key] = path.resolve(path.dirname(settingsFile), settings[group][key]);
    }
};
resolve('zoneConfig', 'startPath');
resolve('zoneConfig', 'assetPath');
resolve('logConfig', 'configFile');
resolve('logConfig', 'outputPath');
// log4net.config writes its file into the folder named by logConfig.outputPath.
process.env.POMELO_LOG_DIR = settings.logConfig ? settings.logConfig.outputPath : '';

const assemblyFile = path.join(settings.zoneConfig.startPath, 'Pomelo.dll');
const init = edge.func({ assemblyFile, typeName: 'Pomelo.EdgeJS', methodName: 'init' });
const fini = edge.func({ assemblyFile, typeName: 'Pomelo.EdgeJS', methodName: 'fini' });

init(settings, (err, result) => {
    if (err) {
        console.error(err);
        process.exit(1);
    }
    console.log('init returned ' + result);
});

// The service runs on CLR threads that Node does not see; this keeps Node's loop alive until a signal.
const alive = setInterval(() => {}, 1 << 30);
const stop = () => fini(null, (err) => {
    if (err) {
        console.error(err);
    }
    clearInterval(alive);
    process.exit(err ? 1 : 0);
});
process.on('SIGINT', stop);
process.on('SIGTERM', stop);
